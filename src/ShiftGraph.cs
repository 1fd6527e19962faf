/*
 * Keeps, for each shift ID, the polygon drawn for the shift and the text block showing its worker,
 * so canvas code can find or drop both by ID. Add replaces any earlier entry for the same ID, and
 * lookups return null for an unknown ID instead of throwing.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace ShiftWork
{
    /// <summary>
    /// シフトIDとキャンバス上の図形（シフトの図形と従業員名）の対応表
    /// </summary>
    public class ShiftGraph
    {
        private Dictionary<int, Polygon> polygons = new Dictionary<int, Polygon>();
        private Dictionary<int, TextBlock> texts = new Dictionary<int, TextBlock>();

        public void Add(int id, Polygon polygon)
        {
            polygons[id] = polygon;
        }

        public void Add(int id, TextBlock text)
        {
            texts[id] = text;
        }

        public Polygon GetPolygon(int id)
        {
            Polygon polygon;
            return polygons.TryGetValue(id, out polygon) ? polygon : null;
        }

        /// <summary>
        /// 従業員名（割り当てがなければ null）
        /// </summary>
        public TextBlock GetTextBlock(int id)
        {
            TextBlock text;
            return texts.TryGetValue(id, out text) ? text : null;
        }

        /// <summary>
        /// Drops only the name entry, so GetTextBlock then returns null while GetPolygon still
        /// finds the shape.
        /// </summary>
        public void RemoveTextBox(int id)
        {
            texts.Remove(id);
        }

        public void Remove(int id)
        {
            polygons.Remove(id);
            texts.Remove(id);
        }

        public void RemoveAll()
        {
            polygons.Clear();
            texts.Clear();
        }
    }
}
