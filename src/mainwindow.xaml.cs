/*
 * Shows one week of shifts as a grid of 24 hourly columns, starting at Env.DayStart, with a
 * varying number of rows per day, and lets a user who passes the AuthUser dialog edit it with the
 * mouse and a context menu. The constructor hooks window-wide mouse handlers that step through
 * DRAW_MODE states to draw, move and resize shift shapes. ShiftTable holds the cells and shift
 * ids, and ShiftGraph keeps the polygon and name label drawn for each id. Copy commands fill
 * CopyShiftInfo; plain paste writes into ShiftTable, while detailed paste saves the table and then
 * writes straight to the database through LINQ to SQL. Most edits end in
 * calendar_MouseDoubleClick, which reloads the week and redraws it with DrawGrid and then
 * DrawGraph, and printing lays the same week out on A4 canvases. The fields mpos, shiftid,
 * polygon, txt, recpos and moffset carry state from a mouse press to the following move, release
 * or menu click.
 */
using Microsoft.Win32;
using ShiftWork;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Xps;

namespace ShiftWork
{
    /// <summary>
    /// main.xaml の相互作用ロジック
    /// </summary>
    public partial class mainWindow : Window
    {
        /// <summary>
        /// Pixel height of one shift row. ConvertShiftTable and FitGrid both divide Y by it, so row
        /// r covers pixels r*20 up to r*20+19.
        /// </summary>
        private const int GRID_HEIGHT = 20;

        /// <summary>
        /// Downward shift, in pixels, that places a worker's name label inside its polygon rather
        /// than on the row's top line.
        /// </summary>
        private const int text_offset = 3;

        /// <summary>
        /// Help text shown in view mode; btnSchedule_Click swaps it with HELP_EDIT when editing
        /// starts and swaps it back when editing ends.
        /// </summary>
        private const string HELP_START = "☞シフトを編集するには、「シフト表の編集」ボタンをクリックします。\n" +
                                          "☞シフト表を印刷するには、「シフト表の印刷」ボタンをクリックします。";

        /// <summary>
        /// Help text shown while in edit mode, set by btnSchedule_Click after a successful AuthUser
        /// check.
        /// </summary>
        private const string HELP_EDIT = "☞シフト作成は、選択した方法でシフトを編集することができます。\n" +
                                         "☞時間の選択は、それぞれ指定したシフトが作成できます。\n" +
                                         "☞選択時間は、１時間単位のシフトが作成できます。\n" +
                                         "☞シフトを作成したいところにマウスを持っていき、左クリックすることでシフトが作成されます。\n" +
                                         "☞マウスを右クリックすることで、メニューが表示され、従業員の割り当てやシフトの削除、コピーができます。\n" +
                                         "☞シフトの移動、時間の増減も自由にできます。";

        /// <summary>
        /// Application name placed in the first-run greeting that OnLoad shows when no admin user
        /// exists yet.
        /// </summary>
        private const string ProductName = "らくらくシフトくん";

        /// <summary>
        /// The shape being drawn, moved or resized. ResizePolygon and GetPolygonWidth read this
        /// field instead of taking a parameter, so it must be set before they are called; the
        /// mouse-down and menu handlers set it first.
        /// </summary>
        private Polygon polygon;
        /// <summary>
        /// Name label that follows polygon during a move. Handlers set it back to null after each
        /// gesture so that a later move of an unassigned shift does not drag a stale label along.
        /// </summary>
        private TextBlock txt;
        /// <summary>
        /// Current state of the mouse state machine; the mouse handlers only act when it holds the
        /// state they expect.
        /// </summary>
        private DRAW_MODE draw_mode;
        /// <summary>
        /// Free or fixed-length drawing; canvas_MouseDown only checks whether it is Free, while the
        /// fixed length itself comes from comboShift.SelectedIndex.
        /// </summary>
        private DRAW_SHIFT draw_shift;
        /// <summary>
        /// Source date of a day or week copy; the paste paths compare it with the target to refuse
        /// pasting a day or week onto itself.
        /// </summary>
        private DateTime CopyDate;
        /// <summary>
        /// Id of the shift copied by menu_CopyShift, used to take its ShiftInfo.
        /// </summary>
        private int CopyShiftid;
        /// <summary>
        /// What the clipboard holds. Anything other than None also makes the next left click on an
        /// empty cell be swallowed in canvas_MouseDown.
        /// </summary>
        private COPY_MODE copy_mode;

        //copy single controler 
        private int copyCtrl;
        /// <summary>
        /// Snapshot of the copied shifts. Single mode uses only element 0; Week entries carry a
        /// weekday that PasteWeek and DoPaste use to pick the target day.
        /// </summary>
        private List<ShiftInfo> CopyShiftInfo;

        /// <summary>
        /// Pixel width and height of the shape under edit, used in canvas_MouseMove to keep a moved
        /// shape inside the canvas.
        /// </summary>
        private Point recsize;
        /// <summary>
        /// Pixel top-left of the shape when the gesture began. ResizeW moves its X along with the
        /// left edge, and a refused move puts the shape and label back here.
        /// </summary>
        private Point recpos;
        /// <summary>
        /// Distance from the shape's top-left to the cursor at mouse down. Move and release
        /// subtract it so the shape does not jump to put its corner under the cursor.
        /// </summary>
        private Point moffset;

        /// <summary>
        /// Cursor position at the last right-button press on the canvas. Every context-menu handler
        /// converts it to a cell, so menu commands act on the spot where the menu was opened, not
        /// where the menu item was clicked.
        /// </summary>
        private Point mpos;

        /// <summary>
        /// First day of the displayed week; calendar_MouseDoubleClick steps it back to that week's
        /// Monday, and DrawGrid, DrawGraph, PasteWeek and printing count days from it.
        /// </summary>
        private DateTime seldate;
        /// <summary>
        /// In-memory cell grid for the displayed week, addressed by column 0..23 and a row counted
        /// across all seven days.
        /// </summary>
        private ShiftTable shifttable;
        /// <summary>
        /// Maps shift ids to the polygon and label drawn for them, so delete, move and resize can
        /// find the canvas elements of a shift.
        /// </summary>
        private ShiftGraph shiftgraph;
        /// <summary>
        /// Shift currently being handled. canvas_MouseMove overwrites it on every hover in
        /// MakeShift mode, and IsResizeE and IsResizeW read it.
        /// </summary>
        private int shiftid;
        /// <summary>
        /// Worker id taken from a context-menu header or from the shift picked at mouse down.
        /// </summary>
        private int workerid;

        /// <summary>
        /// One canvas per printed page, rebuilt by MakeCanvasForPrint on each print.
        /// </summary>
        private List<Canvas> printCanvas;

        /// <summary>
        /// Keeps scrollviewer_SizeChanged from redrawing before OnLoad has loaded the week and
        /// finished its startup dialogs.
        /// </summary>
        private bool OnLoadFinished;

        /// <summary>
        /// Starting value only. DrawGrid recomputes it from the canvas width: a 1000-pixel canvas
        /// with grid_start 146 gives (1000-146)/24 = 35.
        /// </summary>
        private int grid_width = 35;
        /// <summary>
        /// Left pixel edge of the hour columns; the space to its left holds the date and weekday
        /// labels. DrawGrid recomputes it as the width left over after 24 columns.
        /// </summary>
        private int grid_start = 146;

        /// <summary>
        /// Wires the mouse handlers, fills the length combo and sets the initial state to view
        /// mode, Free drawing and no copy.
        /// </summary>
        public mainWindow()
        {
            InitializeComponent();
            // Registered on the window with handledEventsToo set to true, so the handlers run even
            // when a child control has already handled the event; each handler then checks
            // draw_mode and the canvas position.
            this.AddHandler(Window.MouseDownEvent, new RoutedEventHandler(canvas_MouseDown), true);
            this.AddHandler(Window.MouseMoveEvent, new RoutedEventHandler(canvas_MouseMove), true);
            this.AddHandler(Window.MouseUpEvent, new RoutedEventHandler(canvas_MouseUp), true);
            Env.load();

            // Editing stays off until btnSchedule_Click passes the AuthUser check.
            draw_mode = DRAW_MODE.ViewMode;
            recsize = new Point();
            recpos = new Point();
            moffset = new Point();
            mpos = new Point();

            shifttable = new ShiftTable();
            shiftgraph = new ShiftGraph();
            printCanvas = new List<Canvas>();

            // No copy yet; with copyCtrl at 0 the first empty-cell click is not swallowed.
            copy_mode = COPY_MODE.None;
            copyCtrl = 0;
            CopyShiftInfo = new List<ShiftInfo>();

            // Item i for i from 0 to 6 means a shift of i+2 hours, which canvas_MouseDown computes
            // as SelectedIndex + 2; the eighth item, at index 7, selects free drawing.
            comboShift.Items.Add("２時間のシフト");
            comboShift.Items.Add("３時間のシフト");
            comboShift.Items.Add("４時間のシフト");
            comboShift.Items.Add("５時間のシフト");
            comboShift.Items.Add("６時間のシフト");
            comboShift.Items.Add("７時間のシフト");
            comboShift.Items.Add("８時間のシフト");
            comboShift.Items.Add("選択時間");
            // Index 7 is the free-length item, matching DRAW_SHIFT.Free at position 7 of the list
            // in comboShift_SelectionChanged.
            comboShift.SelectedIndex = 7;

            draw_shift = DRAW_SHIFT.Free;

            // Set to true only at the end of OnLoad.
            OnLoadFinished = false;
        }

        /// <summary>
        /// Rebuilds the canvas context menu each time editing starts, so the worker list reflects
        /// workers added or changed since the last edit session.
        /// </summary>
        private void update_contextMenu()
        {
            var color = Env.GetColorList();
            // A fresh menu replaces any earlier one; btnSchedule_Click sets it to null when
            // editing ends, so the menu exists only in edit mode.
            canvas.ContextMenu = new ContextMenu();
            var mWorker = new MenuItem();
            mWorker.Header = "従業員選択";
            // Workers are reloaded so the submenu shows current names, colours and enable flags.
            WorkerMgr.LoadWorkers();
            var workers = WorkerMgr.GetWorkers();

            var worker_list = new List<MenuItem>();
            int wid = 0;
            foreach (var worker in workers)
            {
                // Disabled workers are skipped. wid counts only the items actually added, so
                // worker_list[wid] is always the item created just before.
                if (!worker.enable) continue;
                worker_list.Add(new MenuItem());
                // The header starts with the id padded to six digits followed by a space, and
                // AssignWorker reads those six characters back; id 42 with name A gives "000042
                // A".
                worker_list[wid].Header = worker.id.ToString("000000 ") + worker.name;
                worker_list[wid].Background = color[worker.colorid];
                mWorker.Items.Add(worker_list[wid]);
                // The handler receives the clicked item itself, whose header holds the worker id.
                worker_list[wid].Click += (s, e) => AssignWorker(s);
                wid++;
            }


            var mDel = new MenuItem();
            mDel.Header = "削除";
            mDel.Click += (s, e) => menu_DeleteShift();

            var mDelDay = new MenuItem();
            mDelDay.Header = "１日分の削除";
            mDelDay.Click += (s, e) => menu_DeleteShiftSelectDay();

            var mCopy = new MenuItem();
            mCopy.Header = "シフトのコピー";
            mCopy.Click += (s, e) => menu_CopyShift();

            var mCopyDay = new MenuItem();
            mCopyDay.Header = "１日分のコピー";
            mCopyDay.Click += (s, e) => menu_CopyShiftDay();

            var mCopyWeek = new MenuItem();
            mCopyWeek.Header = "１週間分のコピー";
            mCopyWeek.Click += (s, e) => menu_CopyShiftWeek();

            var mPaste = new MenuItem();
            mPaste.Header = "張り付け";
            mPaste.Click += (s, e) => menu_Paste();
            // Paste items start disabled; SetPasteMenu enables them after a copy and disables them
            // again after a paste or a new drawing.
            mPaste.IsEnabled = false;

            var mPasteDetail = new MenuItem();
            mPasteDetail.Header = "詳細張り付け";
            mPasteDetail.Click += (s, e) => menu_PasteDetail();
            mPasteDetail.IsEnabled = false;

            var mAddRow = new MenuItem();
            mAddRow.Header = "行の追加";
            mAddRow.Click += (s, e) => menu_AddRow();

            // The order of these Add calls puts mPaste at index 6 and mPasteDetail at index 7,
            // which SetPasteMenu depends on.
            canvas.ContextMenu.Items.Add(mWorker);
            canvas.ContextMenu.Items.Add(mDel);
            canvas.ContextMenu.Items.Add(mDelDay);
            canvas.ContextMenu.Items.Add(mCopy);
            canvas.ContextMenu.Items.Add(mCopyDay);
            canvas.ContextMenu.Items.Add(mCopyWeek);
            canvas.ContextMenu.Items.Add(mPaste);
            canvas.ContextMenu.Items.Add(mPasteDetail);
            canvas.ContextMenu.Items.Add(mAddRow);

            // The font is looked up from its family name through the converter rather than set as
            // a FontFamily object.
            var converter = new System.Windows.Media.FontFamilyConverter();
            canvas.ContextMenu.FontFamily =
                (FontFamily)converter.ConvertFromString("HGｺﾞｼｯｸM");
            canvas.ContextMenu.FontSize = 14.0;
        }

        /// <summary>
        /// Enables or disables both paste items together. Every caller runs in edit mode, after
        /// update_contextMenu has built the menu.
        /// </summary>
        private void SetPasteMenu(bool f)
        {
            // Index 6 is mPaste and index 7 is mPasteDetail, as added in update_contextMenu.
            var mPaste = (MenuItem)canvas.ContextMenu.Items.GetItemAt(6);
            mPaste.IsEnabled = f;
            var mPasteDetail = (MenuItem)canvas.ContextMenu.Items.GetItemAt(7);
            mPasteDetail.IsEnabled = f;
        }

        /// <summary>
        /// Gives the shift under the right-click position the worker chosen in the submenu, after
        /// age and clash checks, then recolours the polygon and replaces its name label.
        /// </summary>
        private void AssignWorker(object s)
        {
            // Snapped pixel position of the clicked row; only its Y is used, as the label's top.
            var pos = FitGrid(mpos);
            var mnu = (MenuItem)s;
            var color = Env.GetColorList();
            // A result of 0 or less means the menu was opened over an empty cell, and nothing
            // happens.
            shiftid = shifttable.GetShiftId(ConvertShiftTable(mpos));
            
            if (shiftid > 0)
            {
                polygon = shiftgraph.GetPolygon(shiftid);
                // The first six characters of the header are the zero-padded worker id written by
                // update_contextMenu.
                workerid = Convert.ToInt32(mnu.Header.ToString().Substring(0, 6));
                var worker = WorkerMgr.GetWorkerById(workerid);

                // Workers under 18 may not have a shift that reaches column 18, counted from
                // Env.DayStart; start 16 with length 2 gives 18 and is refused, while start 15
                // with length 2 ends at 17 and passes.
                if (worker.age < 18)
                {
                    var spos = shifttable.FindShift(shiftid);
                    int Length = shifttable.GetShiftLength(shiftid);
                    if (spos.X >= 18 || spos.X+Length>=18)
                    {
                        MessageBox.Show("未成年者は深夜勤務はできません。");
                        return;
                    }

                }
                // When ShiftTable.IsCross reports a clash for this worker, a message is shown and
                // the shift keeps its current worker.
                if (shifttable.IsCross(shiftid,workerid))
                {
                    MessageBox.Show("シフト時間が重複しています。");
                }
                else
                {
                    if (workerid != 0)
                    {
                        // Takes the label ShiftGraph holds for this shift off the canvas and out
                        // of ShiftGraph before the new label is made.
                        txt = shiftgraph.GetTextBlock(shiftid);
                        canvas.Children.Remove(txt);
                        shiftgraph.RemoveTextBox(shiftid);
                    }
                    // The fill colour comes from the worker's colorid, as an index into Env's
                    // colour list.
                    polygon.Fill = color[worker.colorid];
                    shifttable.SetWorkerId(shiftid, workerid);
                    txt = new TextBlock();
                    txt.FontSize = 14;
                    txt.Text = worker.name;
                    // The label spans the whole shift so centred text sits over the polygon;
                    // length 3 with 35-pixel columns gives 105 pixels.
                    txt.Width = grid_width * shifttable.GetShiftLength(shiftid);
                    txt.TextAlignment = TextAlignment.Center;
                    Canvas.SetTop(txt, pos.Y + text_offset);
                    // The left edge comes from the shift's stored start column, not the clicked
                    // column, so the label lines up even when the click was in the middle of the
                    // shift.
                    Canvas.SetLeft(txt, grid_start + grid_width * shifttable.FindShift(shiftid).X);
                    canvas.Children.Add(txt);
                    // Registered under the same id so that delete, move and resize find the label.
                    shiftgraph.Add(shiftid, txt);
                    // Cleared so a later move of another shift does not carry this label.
                    txt = null;
                }
            }
        }

        /// <summary>
        /// Deletes the shift under the right-click position from the table and removes its polygon
        /// and label from the canvas and from ShiftGraph.
        /// </summary>
        private void menu_DeleteShift()
        {
            shiftid = shifttable.GetShiftId(ConvertShiftTable(mpos));
            // An id of 0 or less means the cell is empty and nothing is deleted.
            if (shiftid > 0)
            {
                shifttable.RemoveShift(shiftid);
                polygon = shiftgraph.GetPolygon(shiftid);
                canvas.Children.Remove(polygon);
                txt = shiftgraph.GetTextBlock(shiftid);
                canvas.Children.Remove(txt);
                shiftgraph.Remove(shiftid);
                // The shared references are cleared so no later gesture touches the removed
                // elements.
                polygon = null;
                txt = null;
            }
        }

        /// <summary>
        /// Deletes every shift on the day under the right-click position, after a yes/no
        /// confirmation that shows the date.
        /// </summary>
        private void menu_DeleteShiftSelectDay()
        {
            var cpDate = shifttable.GetDate(ConvertShiftTable(mpos));
            // GetDate returns a nullable date; when it is null nothing is deleted and no question
            // is asked.
            if (cpDate != null)
            {
                if (MessageBox.Show(cpDate.Value.ToString("yyyy年MM月dd日") +
                    "のシフトをすべて削除してよろしいですか？", "確認", MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    // The id list is taken once before the loop, and each id is removed from the
                    // table, the canvas and ShiftGraph in turn.
                    var ShiftList = shifttable.GetShiftIds(cpDate.Value);
                    foreach (int ShiftId in ShiftList)
                    {
                        shifttable.RemoveShift(ShiftId);
                        Polygon pg = shiftgraph.GetPolygon(ShiftId);
                        canvas.Children.Remove(pg);
                        TextBlock tx = shiftgraph.GetTextBlock(ShiftId);
                        canvas.Children.Remove(tx);
                        shiftgraph.Remove(ShiftId);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the shift under the right-click position into CopyShiftInfo as the only entry and
        /// switches to Single copy mode.
        /// </summary>
        private void menu_CopyShift()
        {
            CopyShiftid = shifttable.GetShiftId(ConvertShiftTable(mpos));
            // With copyCtrl reset, the next left click on an empty cell is swallowed once and the
            // copy survives it; a second such click clears the copy and starts drawing.
            copy_mode = COPY_MODE.Single;
            copyCtrl = 0;
            CopyShiftInfo.Clear();
            // The clipboard is cleared first so PasteSingle always reads the new shift at index 0.
            CopyShiftInfo.Add(shifttable.GetShiftInfo(CopyShiftid));
            SetPasteMenu(true);
        }

        /// <summary>
        /// Copies every shift of the day under the right-click position; nothing changes when that
        /// position has no date.
        /// </summary>
        private void menu_CopyShiftDay()
        {
            var cpDate = shifttable.GetDate(ConvertShiftTable(mpos));
            if (cpDate != null)
            {
                // Kept so PasteDay and menu_PasteDetail can refuse pasting onto the same day.
                CopyDate = cpDate.Value;
                copy_mode = COPY_MODE.Day;
                // Each ShiftInfo keeps its column, its row within the day, its length and its
                // worker, which the paste paths use to rebuild the shift.
                var ShiftList = shifttable.GetShiftIds(CopyDate);
                CopyShiftInfo.Clear();
                foreach (int ShiftId in ShiftList)
                {
                    CopyShiftInfo.Add(shifttable.GetShiftInfo(ShiftId));
                }
                copyCtrl = 0;
                SetPasteMenu(true);
            }
        }

        /// <summary>
        /// Week copy takes seldate, which is always a Monday after calendar_MouseDoubleClick, and
        /// collects all seven days. Each ShiftInfo keeps its weekday for PasteWeek.
        /// </summary>
        private void menu_CopyShiftWeek()
        {
            // The source week is the displayed week, whichever cell the menu was opened on.
            CopyDate = seldate;
            copy_mode = COPY_MODE.Week;
            copyCtrl = 0;
            CopyShiftInfo.Clear();
            for (int wk = 0; wk < 7; wk++)
            {
                var ShiftList = shifttable.GetShiftIds(CopyDate.AddDays(wk));
                foreach (int ShiftId in ShiftList)
                {
                    CopyShiftInfo.Add(shifttable.GetShiftInfo(ShiftId));
                }
            }
            SetPasteMenu(true);
        }

        /// <summary>
        /// Runs the plain paste that fits the copy mode, then clears the copy so it can be pasted
        /// only once.
        /// </summary>
        private void menu_Paste()
        {
            // Disabled before pasting, so a second paste needs a new copy.
            SetPasteMenu(false);
            switch (copy_mode)
            {
                case COPY_MODE.Single:
                    PasteSingle();
                    break;
                case COPY_MODE.Day:
                    PasteDay();
                    break;
                case COPY_MODE.Week:
                    PasteWeek();
                    break;
            }
            // Back to None, so later clicks on empty cells are not swallowed by the copyCtrl check
            // in canvas_MouseDown.
            copy_mode = COPY_MODE.None;
        }

        /// <summary>
        /// Places the single copied shift at the cell under the right-click position with the same
        /// length and worker, refusing a worker clash or any occupied target cell.
        /// </summary>
        private void PasteSingle()
        {
            // Only element 0 is read, the one menu_CopyShift stores.
            int Length = CopyShiftInfo[0].len;
            int WorkerId = CopyShiftInfo[0].wid;
            // A wait cursor is shown during the work and the old cursor is put back on every exit
            // path.
            var OldCursor = canvas.Cursor;
            canvas.Cursor = Cursors.Wait;
            Point pos = ConvertShiftTable(mpos);
            // The worker clash test runs only when the copied shift had a worker; 0 means
            // unassigned.
            if (WorkerId > 0)
            {
                // ShiftTable.IsCross2 checks the target position and length against this worker's
                // other shifts.
                if (shifttable.IsCross2(pos, Length, WorkerId))
                {
                    MessageBox.Show("同じ従業員のシフトが重なっています。");
                    canvas.Cursor = OldCursor;
                    return;
                }
            }
            bool flg = false;
            // Every target cell is checked: start column 5 with length 3 checks columns 5, 6 and 7
            // on the clicked row.
            for (int cnt = 0; cnt < Length; cnt++)
            {
                if (shifttable.GetShiftId((int)pos.X + cnt, (int)pos.Y) > 0)
                    flg = true;
            }
            if (flg)
            {
                MessageBox.Show("貼り付け先にすでにシフトが存在します。");
                canvas.Cursor = OldCursor;
            }
            else
            {
                // The paste gets a fresh id, never the source shift's id.
                shiftid = shifttable.GetNewShiftId();
                // Marks the target cells with the new id, starting at the clicked column.
                shifttable.SetShiftId((int)pos.X, (int)pos.Y, shiftid, Length);
                if (WorkerId > 0) shifttable.SetWorkerId(shiftid, WorkerId);
                // Called with null arguments, which it ignores: it reloads the week and redraws,
                // which creates the polygon and label for the pasted shift.
                calendar_MouseDoubleClick(null, null);
                canvas.Cursor = OldCursor;
            }
        }

        /// <summary>
        /// Pastes a copied day onto the day under the right-click position, first offering to clear
        /// that day, adding rows as needed and keeping each shift's row within the day.
        /// </summary>
        private void PasteDay()
        {
            var pos = shifttable.GetDate(ConvertShiftTable(mpos));
            // Copied rows are counted from 0 within their day; adding this value to them gives the
            // row in the table, so it serves as the target day's first row. With tmpRow 12, copied
            // row 2 lands on table row 14.
            int tmpRow = shifttable.GetRowNum(pos.Value);
            // Pasting onto the source day is refused.
            if (CopyDate == pos.Value)
            {
                MessageBox.Show("同じ日に張り付けることはできません。");
            }
            else
            {
                var OldCursor=canvas.Cursor;
                canvas.Cursor=Cursors.Wait;
                // Existing shifts on the target day are removed only after the user agrees; a No
                // answer cancels the whole paste.
                var ShiftList = shifttable.GetShiftIds(pos.Value);
                if (ShiftList.Count > 0)
                {
                    if (MessageBox.Show("張り付ける日にすでにシフトがあります。\n削除してから張り付けしてよろしいですか？", "確認",
                                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        foreach (int ShiftId in ShiftList)
                        {
                            shifttable.RemoveShift(ShiftId);
                            Polygon pg = shiftgraph.GetPolygon(ShiftId);
                            canvas.Children.Remove(pg);
                            TextBlock tx = shiftgraph.GetTextBlock(ShiftId);
                            canvas.Children.Remove(tx);
                            shiftgraph.Remove(ShiftId);
                        }
                    }
                    else
                    {
                        canvas.Cursor = OldCursor;
                        return;
                    }
                }
                // Each copied shift gets a new id and is placed at its own column and day-relative
                // row.
                foreach (ShiftInfo si in CopyShiftInfo)
                {
                    int col = si.col;
                    int row = si.row;
                    int len = si.len;
                    int wid = si.wid;
                    shiftid = shifttable.GetNewShiftId();
                    // Rows are added while the target day has fewer rows than the copied shift
                    // needs (row is counted from 0 within the day).
                    while (row >= shifttable.GetRowCount(pos.Value))
                    {
                        shifttable.InsertRow(pos.Value);
                    }
                    shifttable.SetShiftId(col, tmpRow + row, shiftid, len);
                    // The worker is copied only when one was set; 0 means the shift stays
                    // unassigned.
                    if (wid > 0) shifttable.SetWorkerId(shiftid, wid);
                }
                // Reloads and redraws so the pasted shifts appear on the canvas.
                calendar_MouseDoubleClick(null, null);
                canvas.Cursor = OldCursor;
            }
        }

        /// <summary>
        /// Pastes a copied week onto the displayed week, offering to clear it first; each shift
        /// goes to the day given by its weekday, at its own row within that day.
        /// </summary>
        private void PasteWeek()
        {
            // The displayed week is the source week, so the paste is refused.
            if (CopyDate == seldate)
            {
                MessageBox.Show("同じ週に張り付けることはできません。");
            }
            else
            {
                var OldCursor = canvas.Cursor;
                canvas.Cursor = Cursors.Wait;
                // flg becomes true if any of the seven target days already holds a shift, and then
                // a single question covers the whole week.
                bool flg = false;
                for (int wk = 0; wk < 7; wk++)
                {
                    var ShiftList = shifttable.GetShiftIds(seldate.AddDays(wk));
                    if (ShiftList.Count > 0) flg = true;
                }
                if (flg)
                {
                    if (MessageBox.Show("すでにシフトがあります。\n削除してから張り付けしてよろしいですか？", "確認",
                                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        for (int wk = 0; wk < 7; wk++)
                        {
                            var ShiftList = shifttable.GetShiftIds(seldate.AddDays(wk));
                            foreach (int ShiftId in ShiftList)
                            {
                                shifttable.RemoveShift(ShiftId);
                                Polygon pg = shiftgraph.GetPolygon(ShiftId);
                                canvas.Children.Remove(pg);
                                TextBlock tx = shiftgraph.GetTextBlock(ShiftId);
                                canvas.Children.Remove(tx);
                                shiftgraph.Remove(ShiftId);
                            }

                        }
                    }
                    else
                    {
                        canvas.Cursor = OldCursor;
                        return;
                    }
                }
                foreach (ShiftInfo si in CopyShiftInfo)
                {
                    int col = si.col;
                    int row = si.row;
                    int len = si.len;
                    int wid = si.wid;
                    // The day's first table row is looked up for each shift from that shift's own
                    // weekday, so shifts from different days land in different row blocks.
                    int tmpRow = shifttable.GetRowNum(seldate.AddDays(si.weekday));
                    shiftid = shifttable.GetNewShiftId();
                    // As in PasteDay, rows are added to the target day while it has fewer rows
                    // than the copied row index needs.
                    while (row >= shifttable.GetRowCount(seldate.AddDays(si.weekday)))
                    {
                        shifttable.InsertRow(seldate.AddDays(si.weekday));
                    }
                    shifttable.SetShiftId(col, tmpRow + row, shiftid, len);
                    if (wid > 0)
                    {
                        shifttable.SetWorkerId(shiftid, wid);
                    }
                }
                calendar_MouseDoubleClick(null, null);
                canvas.Cursor = OldCursor;
            }
        }

        /// <summary>
        /// Pastes the copy over a chosen period of one to four weeks on chosen weekdays, writing
        /// straight to the database through DoPaste and then reloading the week.
        /// </summary>
        private void menu_PasteDetail()
        {
            SetPasteMenu(false);
            // The in-memory table is saved first because DoPaste reads and writes db.Shifts
            // directly, and calendar_MouseDoubleClick reloads the week afterwards.
            shifttable.SaveShift();
            var staDate = shifttable.GetDate(ConvertShiftTable(mpos));
            // For Single and Day copies, pasting starting on the source date is refused; Week
            // copies skip this check.
            if (copy_mode != COPY_MODE.Week && CopyDate == staDate.Value)
            {
                MessageBox.Show("同じ日に張り付けることはできません。");
            }
            else
            {
                // A week pasted over its own week starts on the next Monday: a copy of the week of
                // Monday the 3rd starts on the 10th.
                if (copy_mode == COPY_MODE.Week && CopyDate == seldate)
                {
                    staDate = seldate.AddDays(7);
                }
                // The dialog's title names the source date for Day and Week copies and is empty
                // for Single.
                PasteDetail dlgPD = new PasteDetail();
                switch (copy_mode)
                {
                    case COPY_MODE.Single:
                        dlgPD.SetTitleMsg("");
                        break;
                    case COPY_MODE.Day:
                        dlgPD.SetTitleMsg(CopyDate.ToString("コピー元：MM月dd日のシフト"));
                        break;
                    case COPY_MODE.Week:
                        dlgPD.SetTitleMsg(CopyDate.ToString("コピー元：MM月dd日の週のシフト"));
                        break;
                }
                // Nothing is written unless the dialog returns true and the overwrite question is
                // answered OK.
                if (dlgPD.ShowDialog() == true)
                {
                    if (MessageBox.Show("現在あるシフトが上書きされますがよろしいですか？", "確認",
                                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // The period in weeks; it stays 1 if GetKikan matches none of the cases.
                        int kikan = 1;
                        var OldCursor = canvas.Cursor;
                        canvas.Cursor = Cursors.Wait;
                        switch (dlgPD.GetKikan())
                        {
                            case PasteDetail.Kikan.OneWeek:
                                kikan = 1;
                                break;
                            case PasteDetail.Kikan.TwoWeeks:
                                kikan = 2;
                                break;
                            case PasteDetail.Kikan.ThreeWeeks:
                                kikan = 3;
                                break;
                            case PasteDetail.Kikan.FourWeeks:
                                kikan = 4;
                                break;
                        }
                        // Walks kikan times 7 consecutive days from staDate; with kikan 2,
                        // fourteen days are visited, and DoPaste runs for each day whose weekday
                        // is ticked.
                        for (int weeks = 0; weeks < kikan; weeks++)
                        {
                            for (int wkday = 0; wkday < 7; wkday++)
                            {
                                // Each weekday maps to an index from 0 for Monday to 6 for Sunday,
                                // the same numbering Week copies store in ShiftInfo.weekday, so
                                // DoPaste can pick that day's shifts.
                                switch (staDate.Value.DayOfWeek)
                                {
                                    case System.DayOfWeek.Monday:
                                        if (dlgPD.IsMonday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 0);
                                        break;
                                    case System.DayOfWeek.Tuesday:
                                        if (dlgPD.IsTuesday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 1);
                                        break;
                                    case System.DayOfWeek.Wednesday:
                                        if (dlgPD.IsWednesday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 2);
                                        break;
                                    case System.DayOfWeek.Thursday:
                                        if (dlgPD.IsThursday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 3);
                                        break;
                                    case System.DayOfWeek.Friday:
                                        if (dlgPD.IsFriday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 4);
                                        break;
                                    case System.DayOfWeek.Saturday:
                                        if (dlgPD.IsSaturday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 5);
                                        break;
                                    case System.DayOfWeek.Sunday:
                                        if (dlgPD.IsSunday()) DoPaste(staDate.Value, dlgPD.IsCopyWorker(), 6);
                                        break;
                                }
                                // The date moves on after every day, ticked or not, so the loop
                                // always covers whole weeks.
                                staDate = staDate.Value.AddDays(1);
                            }
                        }
                        calendar_MouseDoubleClick(null, null);
                        canvas.Cursor = OldCursor;
                    }
                }
                // The copy is cleared and the completion message shown whether or not the dialog
                // and the question were accepted.
                copy_mode = COPY_MODE.None;
                MessageBox.Show("張り付けが終了しました。");
            }
        }

        /// <summary>
        /// Writes one target day of a detailed paste to the database. Single copies go to
        /// DoPasteSingle; Day and Week copies first delete all of that day's stored shifts, then
        /// insert the copies.
        /// </summary>
        private void DoPaste(DateTime date, Boolean CopyWorker, int wkday)
        {
            if (copy_mode == COPY_MODE.Single)
            {
                DoPasteSingle(date, CopyWorker, wkday);
                return;
            }
            // A new data context per call; its changes are committed by the SubmitChanges calls
            // below.
            Database db = new Database(Env.DatabaseName);
            // All stored shifts on the target date, which a Day or Week paste replaces completely.
            var d_del = from s in db.Shifts
                        where s.Date == date
                        select s;
            // Each shift is dropped from the in-memory table as well as the database, so the table
            // does not keep ids whose records are gone.
            if (d_del.Count() > 0)
            {
                foreach (var s_del in d_del)
                {
                    shifttable.RemoveShift(s_del.ID);
                }
                // The deletes are committed before any insert is queued.
                db.Shifts.DeleteAllOnSubmit(d_del);
                db.SubmitChanges();
            }
            // Week copies insert only the shifts whose weekday equals wkday, so Monday's shifts go
            // only to Mondays.
            if (copy_mode == COPY_MODE.Week)
            {
                var d = from s in CopyShiftInfo
                        where s.weekday == wkday
                        select s;
                foreach (ShiftInfo csi in d)
                {
                    Shifts si = new Shifts();
                    si.Date = date;
                    si.ID = shifttable.GetNewShiftId();
                    si.Len = csi.len;
                    si.Row = csi.row;
                    // Turns a grid column back into a clock hour: with Env.DayStart 6, column 20
                    // becomes (20+6)%24 = 2.
                    si.Start = (csi.col + Env.DayStart) % 24;
                    // Without CopyWorker, and for unassigned source shifts, the new record has a
                    // null worker.
                    if (CopyWorker)
                    {
                        if (csi.wid == 0) si.WorkerID = null;
                        else si.WorkerID = csi.wid;
                    }
                    else si.WorkerID = null;
                    // Cost uses the worker's hourly rate when a worker is set and Env.HyojyunTanka
                    // otherwise, both passed through Env.CalcCost with the start hour and length.
                    if (si.WorkerID != null)
                    {
                        var worker = WorkerMgr.GetWorkerById((int)si.WorkerID);
                        si.Cost = Env.CalcCost(si.Start, si.Len, worker.jikyu);
                    }
                    else
                    {
                        si.Cost = Env.CalcCost(si.Start, si.Len, Env.HyojyunTanka);
                    }
                    db.Shifts.InsertOnSubmit(si);
                }
                // One SubmitChanges commits all inserts for the day.
                db.SubmitChanges();
            }
            else
            {
                // Day copies put every copied shift on each ticked day; wkday is not used on this
                // path.
                foreach (ShiftInfo csi in CopyShiftInfo)
                {
                    Shifts si = new Shifts();
                    si.Date = date;
                    si.ID = shifttable.GetNewShiftId();
                    si.Len = csi.len;
                    si.Row = csi.row;
                    si.Start = (csi.col + Env.DayStart) % 24;
                    if (CopyWorker)
                    {
                        if (csi.wid == 0) si.WorkerID = null;
                        else si.WorkerID = csi.wid;
                    }
                    else si.WorkerID = null;
                    if (si.WorkerID != null)
                    {
                        var worker = WorkerMgr.GetWorkerById((int)si.WorkerID);
                        si.Cost = Env.CalcCost(si.Start, si.Len, worker.jikyu);
                    }
                    else
                    {
                        si.Cost = Env.CalcCost(si.Start, si.Len, Env.HyojyunTanka);
                    }
                    db.Shifts.InsertOnSubmit(si);
                }
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// Removes shifts on the same row of the target date that overlap the copied span, and with
        /// the worker copied that worker's overlapping shifts on the other rows, then inserts the
        /// copy.
        /// </summary>
        private void DoPasteSingle(DateTime date, Boolean CopyWorker, int wkday)
        {
            Database db = new Database(Env.DatabaseName);
            var cpShifts = from s in db.Shifts
                           where (s.Date == date) && (s.Row == CopyShiftInfo[0].row)
                           select s;
            int Start;
            if (cpShifts.Count() > 0)
            {
                foreach (Shifts ss in cpShifts)
                {
                    // Turns a stored clock hour back into a grid column; adding 24 keeps the value
                    // non-negative before the modulo. With DayStart 6, hour 2 gives (2+24-6)%24 =
                    // 20.
                    Start = (ss.Start + 24 - Env.DayStart) % 24;
                    // Overlap holds when the stored shift starts inside the copied span or starts
                    // at or before it and runs past its start. Copied column 10 with length 3
                    // overlaps a stored start of 12, and also a start of 8 with length 3, because
                    // 8+3 = 11 > 10.
                    if ((Start >= CopyShiftInfo[0].col && Start < CopyShiftInfo[0].col + CopyShiftInfo[0].len) ||
                        (Start <= CopyShiftInfo[0].col && (Start + ss.Len) > CopyShiftInfo[0].col))
                    {
                        db.Shifts.DeleteOnSubmit(ss);
                        // The in-memory table is updated only for dates up to the sixth day after
                        // seldate, where it holds the displayed week.
                        if (seldate.AddDays(6) >= date)
                        {
                            shifttable.RemoveShift(ss.ID);
                        }
                    }
                }
            }
            // With the worker copied, a second pass runs filtered by that worker id, on every row
            // of the date, with the same overlap test, so the worker is not booked twice.
            if (CopyWorker)
            {
                cpShifts = from s in db.Shifts
                           where (s.Date == date) && (s.WorkerID == CopyShiftInfo[0].wid)
                           select s;
                if (cpShifts.Count() > 0)
                {
                    foreach (Shifts ss in cpShifts)
                    {
                        Start = (ss.Start + 24 - Env.DayStart) % 24;
                        if ((Start >= CopyShiftInfo[0].col && Start < CopyShiftInfo[0].col + CopyShiftInfo[0].len) ||
                            (Start <= CopyShiftInfo[0].col && (Start + ss.Len) > CopyShiftInfo[0].col))
                        {
                            db.Shifts.DeleteOnSubmit(ss);
                            if (seldate.AddDays(6) >= date)
                            {
                                shifttable.RemoveShift(ss.ID);
                            }
                        }
                    }
                }

            }

            // The copy is built the same way as in DoPaste: a fresh id, clock-hour start, optional
            // worker and a computed cost.
            Shifts si = new Shifts();

            si.Date = date;
            si.ID = shifttable.GetNewShiftId();
            si.Len = CopyShiftInfo[0].len;
            si.Row = CopyShiftInfo[0].row;
            // Example: with DayStart 6, column 20 is stored as hour 2.
            si.Start = (CopyShiftInfo[0].col + Env.DayStart) % 24;
            if (CopyWorker)
            {
                if (CopyShiftInfo[0].wid == 0) si.WorkerID = null;
                else si.WorkerID = CopyShiftInfo[0].wid;
            }
            else si.WorkerID = null;
            if (si.WorkerID != null)
            {
                var worker = WorkerMgr.GetWorkerById((int)si.WorkerID);
                si.Cost = Env.CalcCost(si.Start, si.Len, worker.jikyu);
            }
            else
            {
                si.Cost = Env.CalcCost(si.Start, si.Len, Env.HyojyunTanka);
            }
            db.Shifts.InsertOnSubmit(si);
            // A single SubmitChanges commits the deletes and the insert together.
            db.SubmitChanges();
        }

        /// <summary>
        /// Adds one row to the day under the right-click position and redraws without reloading the
        /// week, so in-memory edits survive the redraw.
        /// </summary>
        private void menu_AddRow()
        {
            var pos = shifttable.GetDate(ConvertShiftTable(mpos));
            // The date comes from the cell under mpos.
            shifttable.InsertRow(pos.Value);
            WorkerMgr.LoadWorkers();
            // DrawGrid recomputes the canvas height from the new row counts, then DrawGraph draws
            // the shifts again.
            DrawGrid(seldate);
            DrawGraph(seldate);
        }

        /// <summary>
        /// Builds the shift shape: a bar with pointed ends whose points sit height/4 in from each
        /// end. Width 70 and height 20 give (5,0), (0,10), (5,20), (65,20), (70,10) and (65,0).
        /// </summary>
        private Polygon CreatePolygon(double width, double height)
        {
            Polygon polygon = new Polygon();
            // The points run anticlockwise from the top-left; indexes 3 to 5 form the right end,
            // which ResizePolygon moves.
            var p1 = new Point(height / 4, 0);
            var p2 = new Point(0, height / 2);
            var p3 = new Point(height / 4, height);
            var p4 = new Point(width - height / 4, height);
            var p5 = new Point(width, height / 2);
            var p6 = new Point(width - height / 4, 0);
            var points = new PointCollection();
            points.Add(p1);
            points.Add(p2);
            points.Add(p3);
            points.Add(p4);
            points.Add(p5);
            points.Add(p6);
            // Point 4, the right tip, has X equal to the width, which GetPolygonWidth reads back.
            polygon.Points = points;
            return polygon;
        }

        /// <summary>
        /// Changes the width of the polygon field by moving only its right-end points, so the left
        /// edge stays put; the west resize therefore also moves Canvas.Left.
        /// </summary>
        private void ResizePolygon(double width, double height)
        {
            var points = polygon.Points;
            // Same formulas as in CreatePolygon, for the right end only.
            points[3] = new Point(width - height / 4, height);
            points[4] = new Point(width, height / 2);
            points[5] = new Point(width - height / 4, 0);
        }

        /// <summary>
        /// Width of the polygon field, read from its right tip.
        /// </summary>
        private double GetPolygonWidth()
        {
            var points = polygon.Points;
            return points[4].X;
        }

        /// <summary>
        /// In edit mode only, starts a gesture at the pressed cell: picking a shift for move or
        /// resize, starting a free drag, or placing a fixed-length shift. A right press only
        /// records the position for the context menu.
        /// </summary>
        private void canvas_MouseDown(object sender, RoutedEventArgs e)
        {
            if (draw_mode == DRAW_MODE.MakeShift)
            {
                var pos = Mouse.GetPosition(canvas);
                // IsOnCanvas uses strict bounds, so a press exactly on an edge is ignored.
                if (IsOnCanvas(pos))
                {
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        Point spos = ConvertShiftTable(Mouse.GetPosition(canvas));
                        // X is -1 left of grid_start, over the date and weekday labels, where no
                        // gesture starts.
                        if (spos.X != -1)
                        {
                            // An id above 0 means the press is on an existing shift.
                            shiftid = shifttable.GetShiftId((int)spos.X, (int)spos.Y);
                            if (shiftid > 0)
                            {
                                polygon = shiftgraph.GetPolygon(shiftid);
                                polygon.Stroke = Brushes.Aqua;

                                // Size and position are taken from the polygon so move and resize
                                // start from its real geometry.
                                recsize.X = GetPolygonWidth();
                                recsize.Y = GRID_HEIGHT;
                                recpos.X = Canvas.GetLeft(polygon);
                                recpos.Y = Canvas.GetTop(polygon);
                                // Offset of the press inside the shape, subtracted from the cursor
                                // during the move.
                                moffset.X = Mouse.GetPosition(canvas).X - recpos.X;
                                moffset.Y = Mouse.GetPosition(canvas).Y - recpos.Y;


                                // A label is picked up only when a worker is set; DrawGraph and
                                // AssignWorker add labels only for assigned shifts.
                                workerid = shifttable.GetWorkerId(shiftid);
                                if (workerid > 0)
                                {
                                    txt = shiftgraph.GetTextBlock(shiftid);
                                }

                                // Within 5 pixels of the right end the gesture resizes east,
                                // within 5 pixels of the left end it resizes west, and elsewhere
                                // it moves; the east test runs first.
                                if (IsResizeE())
                                {
                                    draw_mode = DRAW_MODE.ResizeE;
                                }
                                else if (IsResizeW())
                                {
                                    draw_mode = DRAW_MODE.ResizeW;
                                }
                                else
                                {
                                    draw_mode = DRAW_MODE.MoveShift;
                                }
                            }
                            else//シフトの張り付け先にシフトがない場合
                            {
                                // After a copy the first empty-cell press is swallowed, so the
                                // copy survives a click into blank space.
                                if (copy_mode!=COPY_MODE.None && copyCtrl < 1)
                                {
                                    copyCtrl++;
                                    return;
                                }
                                // The second empty-cell press drops the copy and disables pasting
                                // before drawing starts.
                                copyCtrl = 0;
                                copy_mode = COPY_MODE.None;
                                SetPasteMenu(false);
                                draw_mode = DRAW_MODE.DrawShift;
                                // Pixel top-left of the pressed cell.
                                var pos_f = FitGrid(Mouse.GetPosition(canvas));
                                if (draw_shift == DRAW_SHIFT.Free)
                                {
                                    // Free mode starts with a one-cell shape; canvas_MouseMove
                                    // widens it and canvas_MouseUp stores it. The aqua outline
                                    // marks it as being drawn.
                                    polygon = CreatePolygon(grid_width, GRID_HEIGHT);
                                    recsize.X = grid_width;
                                    recsize.Y = GRID_HEIGHT;
                                    recpos.X = pos_f.X;
                                    recpos.Y = pos_f.Y;
                                    polygon.Stroke = Brushes.Aqua;
                                    polygon.StrokeThickness = 2;
                                    Canvas.SetLeft(polygon, pos_f.X);
                                    Canvas.SetTop(polygon, pos_f.Y);
                                    canvas.Children.Add(polygon);
                                }
                                else
                                {
                                    // Length in hours from the combo: index 2 gives 4.
                                    int Length = comboShift.SelectedIndex + 2;
                                    // The shift must end by column 24: a start of 21 with length 4
                                    // reaches 25 and is refused, while a start of 20 fills columns
                                    // 20 to 23.
                                    if ((spos.X + Length) <= 24)
                                    {
                                        bool flg = true;
                                        // Every target cell must be empty; any nonzero id refuses
                                        // the placement.
                                        for (int cnt = 0; cnt < Length; cnt++)
                                        {
                                            if (shifttable.GetShiftId((int)spos.X + cnt, (int)spos.Y) != 0)
                                            {
                                                flg = false;
                                            }
                                        }
                                        if (flg)
                                        {
                                            polygon = CreatePolygon(grid_width * Length, GRID_HEIGHT);
                                            recsize.X = grid_width * Length;
                                            recsize.Y = GRID_HEIGHT;
                                            recpos.X = pos_f.X;
                                            recpos.Y = pos_f.Y;
                                            polygon.Stroke = Brushes.DarkGray;
                                            polygon.Fill = Brushes.White;
                                            polygon.StrokeThickness = 1;
                                            Canvas.SetLeft(polygon, pos_f.X);
                                            Canvas.SetTop(polygon, pos_f.Y);
                                            canvas.Children.Add(polygon);
                                            shiftid = shifttable.GetNewShiftId();
                                            // Unlike Free mode, a fixed-length shift is stored in
                                            // the table and in ShiftGraph at once.
                                            shifttable.SetShiftId((int)spos.X, (int)spos.Y, shiftid, Length);

                                            shiftgraph.Add(shiftid, polygon);
                                        }
                                        else
                                        {
                                            MessageBox.Show("シフトが重なっています");
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("時間が遅すぎます。");
                                    }
                                    // Back to MakeShift, since a fixed-length placement has no
                                    // drag to finish.
                                    draw_mode = DRAW_MODE.MakeShift;
                                }
                            }
                        }
                    }
                    // Records where the context menu was opened; every menu handler works on this
                    // position.
                    if (Mouse.RightButton == MouseButtonState.Pressed)
                    {
                        mpos = Mouse.GetPosition(canvas);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the active gesture as the cursor moves and, when idle in edit mode, sets the
        /// cursor to show what a press would do.
        /// </summary>
        private void canvas_MouseMove(object sender, RoutedEventArgs e)
        {
            //シフトの作成中の図を描く
            if (draw_mode == DRAW_MODE.DrawShift)
            {
                // The cursor cell and the start cell of the shape being drawn are compared on the
                // start row.
                Point pos = FitGrid(Mouse.GetPosition(canvas));
                Point spos = ConvertShiftTable(recpos);
                Point cpos = ConvertShiftTable(pos);
                bool e_flg = false;
                // The preview grows only if no cell from the start column to the cursor column on
                // that row is taken.
                for (int cnt = (int)spos.X; cnt <= (int)cpos.X; cnt++)
                {
                    if (shifttable.GetShiftId(cnt, (int)spos.Y) > 0) e_flg = true;
                }
                if (!e_flg)
                {
                    // Only rightward drags change the width: with columns 35 pixels wide from 146,
                    // a start at 216 (column 2) and the cursor at 286 (column 4) give 286-216+35 =
                    // 105 pixels, three cells.
                    if (pos.X >= recpos.X)
                    {
                        ResizePolygon(pos.X - recpos.X + grid_width, GRID_HEIGHT);
                    }
                }
            }
            if (draw_mode == DRAW_MODE.MoveShift)
            {
                Point pos = Mouse.GetPosition(canvas);
                // Above the canvas the move is not updated.
                if (pos.Y >= 0)
                {
                    // The shape's corner follows the cursor at the same offset it had at mouse
                    // down.
                    pos.X -= moffset.X;
                    pos.Y -= moffset.Y;
                    // The shape is clamped so its right and bottom edges stay inside the canvas.
                    if (pos.X + recsize.X > canvas.Width)
                    {
                        pos.X = canvas.Width - recsize.X;
                    }
                    if (pos.Y + recsize.Y > canvas.Height)
                    {
                        pos.Y = canvas.Height - recsize.Y;
                    }

                    // Snapped to a cell; the table itself changes only on release.
                    pos = FitGrid(pos);
                    Canvas.SetLeft(polygon, pos.X);
                    Canvas.SetTop(polygon, pos.Y);
                    // Only assigned shifts have a label to move along.
                    if(txt!=null)
                    {
                        Canvas.SetLeft(txt, pos.X);
                        Canvas.SetTop(txt, pos.Y + text_offset);
                    }
                }
            }
            if (draw_mode == DRAW_MODE.ResizeE)
            {
                Point pos = Mouse.GetPosition(canvas);
                // Grows by one cell when the cursor passes the right edge and the cell it would
                // take, on the shift's own row, is empty or belongs to this shift.
                if ((pos.X > recpos.X + GetPolygonWidth()) && (pos.X <= canvas.Width))
                {
                    int ShiftId = shifttable.GetShiftId(ConvertShiftTable(new Point(recpos.X + GetPolygonWidth(), recpos.Y)));
                    if (ShiftId == 0 || ShiftId == shiftid)
                    {
                        ResizePolygon(GetPolygonWidth() + grid_width, GRID_HEIGHT);
                    }
                }
                else if (pos.X < (recpos.X + GetPolygonWidth() - grid_width))
                {
                    // The shrink step never goes below one cell; with a left edge of 216 and width
                    // 105, it shrinks once the cursor is left of 286.
                    if (GetPolygonWidth() > grid_width)
                    {
                        ResizePolygon(GetPolygonWidth() - grid_width, GRID_HEIGHT);
                    }
                }
            }
            // The west edge follows the cursor one cell at a time: shrinking moves recpos right by
            // one cell, growing moves it left, and the right edge stays where it was.
            if (draw_mode == DRAW_MODE.ResizeW)
            {
                Point pos = Mouse.GetPosition(canvas);
                // The cursor past the first cell drops that cell, but never the last one.
                if (pos.X > (recpos.X + grid_width))
                {
                    if (GetPolygonWidth() > grid_width)
                    {
                        ResizePolygon(GetPolygonWidth() - grid_width, GRID_HEIGHT);
                        recpos.X += grid_width;
                        Canvas.SetLeft(polygon, recpos.X);

                    }
                }
                else if (pos.X < (recpos.X))
                {
                    // The cell just left of the shape must be empty or belong to this shift before
                    // the shape grows left.
                    int ShiftId = shifttable.GetShiftId(ConvertShiftTable(new Point(recpos.X - grid_width, recpos.Y)));
                    if (ShiftId == 0 || ShiftId == shiftid)
                    {
                        // Widening moves only the right points, so the left is moved by one cell
                        // to keep the right edge fixed.
                        ResizePolygon(GetPolygonWidth() + grid_width, GRID_HEIGHT);
                        recpos.X -= grid_width;
                        Canvas.SetLeft(polygon, recpos.X);
                    }
                }
            }
            // Idle in edit mode: the cursor shows scroll arrows near a shift's ends, a hand over
            // its middle and an arrow over empty cells.
            if (draw_mode == DRAW_MODE.MakeShift)
            {
                // This overwrites the shared shiftid on every move, and IsResizeW and IsResizeE
                // then test against it.
                shiftid = shifttable.GetShiftId(ConvertShiftTable(Mouse.GetPosition(canvas)));
                if (shiftid > 0)
                {
                    if (IsResizeW())
                    {
                        canvas.Cursor = Cursors.ScrollW;
                    }
                    else if (IsResizeE())
                    {
                        canvas.Cursor = Cursors.ScrollE;
                    }
                    else
                    {
                        canvas.Cursor = Cursors.Hand;
                    }
                }
                else
                {
                    canvas.Cursor = Cursors.Arrow;
                }
            }


        }

        /// <summary>
        /// Finishes the gesture on left release and writes the result into ShiftTable, or puts the
        /// shape back when the result is refused.
        /// </summary>
        private void canvas_MouseUp(object sender, RoutedEventArgs e)
        {
            // Free drawing ends here; fixed-length shifts were stored at mouse down.
            if (draw_mode == DRAW_MODE.DrawShift)
            {
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    draw_mode = DRAW_MODE.MakeShift;
                    Point spos = ConvertShiftTable(recpos);
                    Point pos = ConvertShiftTable(Mouse.GetPosition(canvas));
                    // Releasing left of the start gives a one-cell shift.
                    if (pos.X < spos.X)
                    {
                        pos.X = spos.X;
                    }
                    // As in the preview, the shift ends before the first cell another shift holds.
                    for (int cnt = (int)spos.X + 1; cnt <= (int)pos.X; cnt++)
                    {
                        if (shifttable.GetShiftId(cnt, (int)spos.Y) > 0)
                        {
                            pos.X = cnt - 1;
                            break;
                        }
                    }
                    // The outline and fill change from the drawing look to the stored look.
                    polygon.Stroke = Brushes.DarkGray;
                    polygon.Fill = Brushes.White;
                    // The new id is registered with the polygon and written over pos.X-spos.X+1
                    // cells: a start of 3 released at 7 with column 5 taken ends at 4 and has
                    // length 2.
                    shiftid = shifttable.GetNewShiftId();
                    shiftgraph.Add(shiftid, polygon);
                    shifttable.SetShiftId((int)spos.X, (int)spos.Y, shiftid, (int)(pos.X - spos.X + 1));
                }
            }
            if (draw_mode == DRAW_MODE.MoveShift)
            {
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    draw_mode = DRAW_MODE.MakeShift;
                    // The target cell is worked out from the release point minus the grab offset,
                    // clamped to the canvas.
                    var pos = Mouse.GetPosition(canvas);
                    var sLength = shifttable.GetShiftLength(shiftid);
                    pos.X = pos.X - moffset.X;
                    // The right edge uses the stored length, so a 3-cell shift cannot start closer
                    // than 105 pixels to the right edge with 35-pixel columns.
                    if (pos.X + sLength * grid_width > canvas.Width) pos.X = canvas.Width - sLength * grid_width;
                    pos.Y = pos.Y - moffset.Y;
                    if (pos.Y > canvas.Height) pos.Y = canvas.Height - GRID_HEIGHT;
                    pos = ConvertShiftTable(pos);
                    // Cells left of the grid or above the canvas are clamped to 0.
                    if (pos.X < 0) pos.X = 0;
                    if (pos.Y < 0) pos.Y = 0;
                    bool f = false;
                    // Cells holding this shift's own id do not count, so moving a shift by part of
                    // its own length is allowed.
                    for (int cnt = 0; cnt < sLength; cnt++)
                    {
                        int sId = shifttable.GetShiftId((int)pos.X + cnt, (int)pos.Y);
                        if ((sId > 0) && (sId != shiftid))
                        {
                            f = true;
                        }
                    }
                    // On a clash the shape goes back to recpos; the label is restored only when
                    // the shift has a worker, since only then was txt picked up.
                    if (f)
                    {
                        MessageBox.Show("シフトが重なっています");
                        Canvas.SetLeft(polygon, recpos.X);
                        Canvas.SetTop(polygon, recpos.Y);
                        polygon.Stroke = Brushes.DarkGray;
                        if (shifttable.GetWorkerId(shiftid) != 0)
                        {
                            Canvas.SetLeft(txt, recpos.X);
                            Canvas.SetTop(txt, recpos.Y + text_offset);
                            txt = null;
                        }
                    }
                    else
                    {
                        // The shift's worker is checked with ShiftTable.IsCross at the new
                        // position before the move is stored.
                        int tmpW = shifttable.GetWorkerId(shiftid);
                        if (shifttable.IsCross(pos, shiftid, tmpW))
                        {
                            MessageBox.Show("従業員が重複しています。");
                            Canvas.SetLeft(polygon, recpos.X);
                            Canvas.SetTop(polygon, recpos.Y);
                            polygon.Stroke = Brushes.DarkGray;
                            if (tmpW != 0)
                            {
                                Canvas.SetLeft(txt, recpos.X);
                                Canvas.SetTop(txt, recpos.Y + text_offset);
                                txt = null;
                            }
                            return;
                        }
                        // The age rule at the new position: for a worker under 18 the shift may
                        // not reach column 18, so a start of 15 with length 3 is refused.
                        if (tmpW != 0)
                        {
                            Worker worker = WorkerMgr.GetWorkerById(tmpW);
                            if (worker.age < 18 && pos.X + shifttable.GetShiftLength(shiftid) > 17)
                            {
                                MessageBox.Show("未成年者は深夜勤務はできません。");
                                Canvas.SetLeft(polygon, recpos.X);
                                Canvas.SetTop(polygon, recpos.Y);
                                polygon.Stroke = Brushes.DarkGray;
                                Canvas.SetLeft(txt, recpos.X);
                                Canvas.SetTop(txt, recpos.Y + text_offset);
                                txt = null;
                                return;
                            }
                        }
                        // Only now is the table updated; the polygon already sits at the snapped
                        // spot from the last mouse move.
                        shifttable.MoveShift(shiftid, pos);
                        polygon.Stroke = Brushes.DarkGray;
                        txt = null;
                    }
                }
            }
            // Stores an east resize: the old cells are cleared, then the cells are rewritten from
            // the same start with the new length.
            if (draw_mode == DRAW_MODE.ResizeE)
            {
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    draw_mode = DRAW_MODE.MakeShift;
                    var spos = shifttable.FindShift(shiftid);
                    var len = shifttable.GetShiftLength(shiftid);
                    // Writing 0 over the old length frees cells the shift no longer uses when it
                    // shrank.
                    shifttable.SetShiftId((int)spos.X, (int)spos.Y, 0, len);
                    // The new length is the polygon width in whole cells: 140 pixels with 35-pixel
                    // columns gives 4.
                    shifttable.SetShiftId((int)spos.X, (int)spos.Y, shiftid, (int)GetPolygonWidth() / grid_width);
                    polygon.Stroke = Brushes.DarkGray;
                    txt = shiftgraph.GetTextBlock(shiftid);
                    // The label, if the shift has one, takes the new width so its text stays
                    // centred.
                    if (txt != null) txt.Width = GetPolygonWidth();
                    txt = null;
                }
            }
            // Stores a west resize: the old cells are cleared, and the new start column comes from
            // recpos, which the move handler shifted along with the left edge.
            if (draw_mode == DRAW_MODE.ResizeW)
            {
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    draw_mode = DRAW_MODE.MakeShift;
                    var spos = shifttable.FindShift(shiftid);
                    var len = shifttable.GetShiftLength(shiftid);
                    shifttable.SetShiftId((int)spos.X, (int)spos.Y, 0, len);
                    // Only the column is taken from recpos; the row stays the shift's stored row.
                    var pos = ConvertShiftTable(recpos);
                    shifttable.SetShiftId((int)pos.X, (int)spos.Y, shiftid, (int)GetPolygonWidth() / grid_width);
                    polygon.Stroke = Brushes.DarkGray;
                    txt = shiftgraph.GetTextBlock(shiftid);
                    if (txt != null)
                    {
                        txt.Width = GetPolygonWidth();
                        // The label follows the new left edge as well as the new width.
                        Canvas.SetLeft(txt, recpos.X);
                    }
                    txt = null;
                }
            }
        }

        /// <summary>
        /// True when the cursor is within 5 pixels of the right end of the shift in the shiftid
        /// field. A start of 2 and length 3 with 35-pixel columns from 146 end at 321, so X above
        /// 316 counts.
        /// </summary>
        private bool IsResizeE()
        {
            var spos = shifttable.FindShift(shiftid);
            if (Mouse.GetPosition(canvas).X > (spos.X + shifttable.GetShiftLength(shiftid)) * grid_width + grid_start - 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the cursor is within 5 pixels of the left end of the shift in shiftid; a start
        /// of 2 gives 216, so X below 221 counts.
        /// </summary>
        private bool IsResizeW()
        {
            var spos = shifttable.FindShift(shiftid);
            if (Mouse.GetPosition(canvas).X < spos.X * grid_width + grid_start + 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts the window maximised, loads the saved picture if its file exists, draws the week,
        /// runs first-time setup when no admin user exists, checks the licence and finally allows
        /// resize redraws.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            Left = 0;
            Top = 0;
            WindowState = System.Windows.WindowState.Maximized;
            txtHelp.Text = HELP_START;

            // The picture is loaded only when a path is stored and the file still exists.
            if (Env.ImagePath != null)
            {
                if (File.Exists(Env.ImagePath))
                {
                    imagePicture.Source = new BitmapImage(new Uri(Env.ImagePath));
                }
            }
            // The week is drawn before any startup dialog, so the grid is visible behind them.
            calendar_MouseDoubleClick(null, null);
            AdminUser ausr = new AdminUser();
            // No admin user means a first start: an admin is registered, the settings dialog runs
            // and the week is drawn again.
            if (ausr.GetAdminUserCount() == 0)
            {
                MessageBox.Show("はじめまして\nコンビニエンスストア向けシフト表管理ツール「" + ProductName + "」\nを実行するには、まず最初に管理用のユーザを登録する必要があります。");
                ausr.ShowDialog();
                MessageBox.Show("次に、環境設定を行う必要があります。");
                SetupEnv se = new SetupEnv();
                se.ShowDialog();
                calendar_MouseDoubleClick(null, null);
                MessageBox.Show("これで、設定は終了です。\n後は、必要に応じて従業員を登録してください。");
            }
            // An unregistered copy still inside its trial is offered registration; one past its
            // trial gets the licence message.
            if (Env.IsRegisterd() != true)
            {
                if (Env.IsTrialEnd() != true)
                {
                    if (MessageBox.Show("現在、試用期間中です。\n試用期間終了日は、"
                                + Env.TrialEndDate().ToString("yyyy/MM/dd") + "です。\n"
                                + "ライセンスを登録しますか？", "確認", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Register rg = new Register();
                        rg.ShowDialog();
                    }
                }
                else
                {
                    ShowLicenseMsg();
                }
            }
            // From here on, resizing the scroll viewer redraws the grid.
            OnLoadFinished = true;
        }

        /// <summary>
        /// The message every licence-gated command shows when the copy is unregistered and its
        /// trial is over.
        /// </summary>
        private void ShowLicenseMsg()
        {
            MessageBox.Show("試用期間が終了しました。\n" +
                            "継続して使用するためには、ライセンスの購入をお願いいたします。\n" +
                            "ライセンス購入に関しては、http://www.taltevo.example/ をご覧ください。");
        }

        /// <summary>
        /// True only for points strictly inside the canvas; the edges themselves count as outside.
        /// </summary>
        private bool IsOnCanvas(Point pos)
        {
            if (pos.X > 0 && pos.X < canvas.Width)
                if (pos.Y > 0 && pos.Y < canvas.Height)
                    return true;

            return false;
        }

        /// <summary>
        /// Turns a canvas pixel point into a grid cell: column from X past grid_start, row from Y.
        /// With grid_start 146 and 35-pixel columns, (230, 45) gives column (230-146)/35 = 2 and
        /// row 45/20 = 2.
        /// </summary>
        private Point ConvertShiftTable(Point pos)
        {
            Point npos;
            npos = new Point();
            // Left of grid_start the column is -1; right of the canvas it is clamped to the last
            // column, 23.
            if (pos.X >= grid_start && pos.X <= canvas.Width)
            {
                int x = (int)(pos.X - grid_start) / grid_width;

                npos.X = x;
            }
            else if (pos.X > canvas.Width)
            {
                npos.X = 23;
            }
            else npos.X = -1;
            // Outside the canvas height the row is -1.
            if (pos.Y >= 0 && pos.Y < canvas.Height)
            {
                int y = (int)pos.Y / GRID_HEIGHT;
                npos.Y = y;
            }
            else npos.Y = -1;
            return npos;
        }

        /// <summary>
        /// Snaps a pixel point to the top-left pixel of its cell, clamping the column to 0..23 and
        /// the row to at least 0. With the values above, (230, 45) becomes (216, 40).
        /// </summary>
        private Point FitGrid(Point pos)
        {
            Point npos;
            npos = new Point();
            // The cast applies to the difference before the integer division.
            int x = (int)(pos.X - grid_start) / grid_width;
            int y = (int)(pos.Y) / GRID_HEIGHT;
            if (x < 0) x = 0;
            if (y < 0) y = 0;
            // Rows have no upper clamp; callers such as the move handler clamp Y to the canvas
            // themselves.
            if (x > 23) x = 23;
            npos.X = x * grid_width + grid_start;
            npos.Y = y * GRID_HEIGHT;
            return npos;
        }

        /// <summary>
        /// Reloads the week that contains the calendar's selected date, or its display date when
        /// none is selected, and redraws it; other methods call it with null arguments, which it
        /// never reads.
        /// </summary>
        private void calendar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Cursor szcr = calendar.Cursor;
            calendar.Cursor = Cursors.Wait;

            // seldate falls back to the month being shown when no date is selected.
            seldate = calendar.SelectedDate ?? calendar.DisplayDate;
            // The index of the matching weekday is the number of days back to Monday: Thursday is
            // index 3, so three days are subtracted, and Sunday is index 6. After the change the
            // date is a Monday, which sits at index 0, so no later index matches again.
            var wdArray = new System.DayOfWeek[] {DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday,DayOfWeek.Thursday,DayOfWeek.Friday,DayOfWeek.Saturday,DayOfWeek.Sunday};
            for (int dd = 0; dd < wdArray.Length; dd++)
            {
                if (wdArray[dd] == seldate.DayOfWeek) seldate = seldate.AddDays(-dd);
            }
            // The table is reloaded for the Monday-based week before the canvas width is reset and
            // both draw steps run.
            shifttable.LoadShift(seldate);
            WorkerMgr.LoadWorkers();
            canvas.Width = scrollviewer.ViewportWidth;
            DrawGrid(seldate);
            DrawGraph(seldate);
            calendar.Cursor = szcr;
        }

        /// <summary>
        /// Clears both canvases and draws the week's grid: hour lines and hour labels, each day's
        /// date, weekday, holiday and event text, and a line under every row. DrawGraph must
        /// follow, since the shapes are removed here.
        /// </summary>
        private void DrawGrid(DateTime date)
        {
            var dt = date;
            canvas.Children.Clear();
            canvas2.Children.Clear();
            // Column width comes from the canvas width minus the current grid_start: 1000 pixels
            // with 146 gives (1000-146)/24 = 35.
            grid_width = (int)(canvas.Width - grid_start) / 24;
            // grid_start takes the remainder, so the 24 columns end exactly at the right edge:
            // 1000 - 35*24 = 160.
            grid_start = (int)(canvas.Width - grid_width * 24);
            int rows = 0;
            for (int i = 0; i < 7; i++)
            {
                rows = rows + shifttable.GetRowCount(date.AddDays(i));
            }
            // The canvas is exactly as tall as all rows of the seven days, 20 pixels each; 25 rows
            // give 500 pixels.
            canvas.Height = rows * GRID_HEIGHT;

            Line vert_line = new Line();
            vert_line.StrokeThickness = 0.5;
            vert_line.Stroke = Brushes.DarkGray;
            vert_line.X1 = 0.0;
            vert_line.X2 = 0.0;
            vert_line.Y1 = 0.0;
            vert_line.Y2 = canvas.Height;
            canvas.Children.Add(vert_line);
            // This line splits the label area in half, with the date number on the left and the
            // weekday on the right.
            Canvas.SetLeft(vert_line, grid_start / 2);
            Canvas.SetTop(vert_line, 0);

            Line vert_line2 = new Line();
            vert_line2.StrokeThickness = 0.5;
            vert_line2.Stroke = Brushes.DarkGray;
            vert_line2.X1 = 0.0;
            vert_line2.X2 = 0.0;
            vert_line2.Y1 = 0.0;
            vert_line2.Y2 = canvas.Height;
            canvas.Children.Add(vert_line2);
            // This line marks where the hour columns begin.
            Canvas.SetLeft(vert_line2, grid_start);
            Canvas.SetTop(vert_line2, 0);

            for (int cntH = 0; cntH < 24; cntH++)
            {
                Line vert_lineH = new Line();
                vert_lineH.StrokeThickness = 0.5;
                // Env.BaseShift is read at the clock hour of each column, and a "1" there draws
                // the line in black instead of dark grey; with DayStart 6, column 0 reads index 6.
                if (Env.BaseShift.Substring((cntH + Env.DayStart) % 24, 1) == "1")
                {
                    vert_lineH.Stroke = Brushes.Black;
                }
                else
                {
                    vert_lineH.Stroke = Brushes.DarkGray;
                }
                vert_lineH.X1 = 0.0;
                vert_lineH.X2 = 0.0;
                vert_lineH.Y1 = 0.0;
                vert_lineH.Y2 = canvas.Height;
                Canvas.SetLeft(vert_lineH, grid_start + (cntH) * grid_width);
                Canvas.SetTop(vert_lineH, 0);
                canvas.Children.Add(vert_lineH);

                TextBlock tbk = new TextBlock();
                tbk.FontSize = 14;
                // Labels show clock hours: with DayStart 6 they run 6, 7, ..., 23, 0, ..., 5.
                int cntH2 = (cntH + Env.DayStart) % 24;
                tbk.Foreground = Brushes.Black;
                tbk.Text = " " + cntH2;
                tbk.Width = grid_width;
                tbk.TextAlignment = TextAlignment.Center;
                Canvas.SetTop(tbk, 8);
                // Each hour label goes on canvas2 and is centred on its line, half a column to the
                // left, moved 4 pixels further left.
                Canvas.SetLeft(tbk, grid_start + cntH * grid_width - grid_width / 2 - 4);
                canvas2.Children.Add(tbk);

            }
            Line hori_line = new Line();
            hori_line.Stroke = Brushes.Black;
            hori_line.StrokeThickness = 0.5;
            hori_line.X1 = 0;
            hori_line.X2 = canvas.Width;
            hori_line.Y1 = 0;
            hori_line.Y2 = 0;
            hori_line.HorizontalAlignment = HorizontalAlignment.Left;
            hori_line.VerticalAlignment = VerticalAlignment.Center;
            Canvas.SetLeft(hori_line, 0);
            Canvas.SetTop(hori_line, 0);
            canvas.Children.Add(hori_line);
            // shiftrow counts row lines across the whole week; tRow is the pixel top of the
            // current day's block.
            int shiftrow = 1;
            int tRow = 0;
            string[] wdtext = { "月", "火", "水", "木", "金", "土", "日" };

            // Days are drawn from Monday, matching the wdtext order.
            for (int wdCnt = 0; wdCnt < 7; wdCnt++)
            {
                int wdRow = shifttable.GetRowCount(date.AddDays(wdCnt));

                TextBlock tbl1 = new TextBlock();
                tbl1.FontSize = 20;
                tbl1.Text = dt.Day.ToString();
                tbl1.Width = grid_start / 2;
                tbl1.TextAlignment = TextAlignment.Center;
                // Labels sit one row above the middle of the day's block: 4 rows starting at pixel
                // 0 give 20*4/2 - 20 = 20.
                Canvas.SetTop(tbl1, (GRID_HEIGHT) * wdRow / 2 + tRow - GRID_HEIGHT);
                Canvas.SetLeft(tbl1, 0);
                canvas.Children.Add(tbl1);

                TextBlock tbl = new TextBlock();
                tbl.FontSize = 20;
                tbl.Text = wdtext[wdCnt];

                Holiday hol = Env.GetHoliday(date.AddDays(wdCnt));
            
                // Sunday, the seventh day, and any day with a holiday description get a red
                // weekday.
                if(wdCnt==6||hol.Desc!=null)
                {
                    tbl.Foreground = Brushes.Red;
                }
                else
                {
                    tbl.Foreground = Brushes.Black;
                }

                tbl.Width = grid_start / 2;
                tbl.TextAlignment = TextAlignment.Center;
                Canvas.SetTop(tbl, (GRID_HEIGHT) * wdRow / 2 + tRow - GRID_HEIGHT);
                Canvas.SetLeft(tbl, grid_start / 2);
                canvas.Children.Add(tbl);

                if (hol.Desc != null)
                {
                    TextBlock tbh = new TextBlock();
                    tbh.Text = hol.Desc;
                    tbh.FontSize = 14;
                    tbh.Width = grid_start;
                    tbh.Foreground = Brushes.Red;
                    tbh.Background = Brushes.LightGreen;
                    tbh.TextAlignment = TextAlignment.Center;
                    // A holiday name goes one row below the block's middle; an event goes 40
                    // pixels below it when a holiday is shown and one row below otherwise, so the
                    // two never overlap.
                    Canvas.SetTop(tbh, (tRow) + (GRID_HEIGHT) * wdRow / 2 + GRID_HEIGHT);
                    Canvas.SetLeft(tbh, 0);
                    canvas.Children.Add(tbh);
                }
                Holiday evt = Env.GetEvent(date.AddDays(wdCnt));
                if (evt.Desc != null)//イベントを表示
                {
                    TextBlock tbh = new TextBlock();
                    tbh.Text = evt.Desc;
                    tbh.FontSize = 14;
                    tbh.Width = grid_start;
                    tbh.Background = Brushes.LightGreen;
                    tbh.TextAlignment = TextAlignment.Center;
                    if (hol.Desc != null)//休日の下に表示
                    {
                        Canvas.SetTop(tbh, (tRow) + (GRID_HEIGHT) * wdRow / 2 + 40);
                    }
                    else
                    {
                        Canvas.SetTop(tbh, (tRow) + (GRID_HEIGHT) * wdRow / 2 + GRID_HEIGHT);
                    }
                    Canvas.SetLeft(tbh, 0);
                    canvas.Children.Add(tbh);
                }            

                // Rows inside a day get grey lines that start at grid_start, leaving the label
                // area uncrossed.
                for (int i = 1; i < wdRow; i++)
                {
                    Line line = new Line();
                    line.Stroke = Brushes.DarkGray;
                    line.StrokeThickness = 0.5;
                    line.X1 = 0;
                    line.X2 = canvas.Width - grid_start;
                    line.Y1 = 0;
                    line.Y2 = 0;
                    line.HorizontalAlignment = HorizontalAlignment.Left;
                    line.VerticalAlignment = VerticalAlignment.Center;
                    Canvas.SetLeft(line, grid_start);
                    Canvas.SetTop(line, shiftrow * GRID_HEIGHT);
                    canvas.Children.Add(line);
                    shiftrow++;
                }
                // The line under the day's last row is black and runs across the full width, over
                // the labels too.
                Line line2 = new Line();
                line2.Stroke = Brushes.Black;
                line2.StrokeThickness = 0.5;
                line2.X1 = 0;
                line2.X2 = canvas.Width;
                line2.Y1 = 0;
                line2.Y2 = 0;
                line2.HorizontalAlignment = HorizontalAlignment.Left;
                line2.VerticalAlignment = VerticalAlignment.Center;
                Canvas.SetLeft(line2, 0);
                Canvas.SetTop(line2, shiftrow * GRID_HEIGHT);
                canvas.Children.Add(line2);
                dt = dt.AddDays(1);
                shiftrow++;
                // The next day's block starts right below this day's rows.
                tRow = tRow + wdRow * GRID_HEIGHT;
            }

        }

        /// <summary>
        /// Draws a polygon for every shift in the table, filled with its worker's colour or white,
        /// and a name label for assigned shifts, registering both in ShiftGraph.
        /// </summary>
        private void DrawGraph(DateTime date)
        {
            int row = 0;
            var color = Env.GetColorList();
            // ShiftGraph is emptied here but the canvas is not; every caller runs DrawGrid first,
            // which clears the canvas.
            shiftgraph.RemoveAll();
            for (int cday = 0; cday < 7; cday++)
            {
                var sRow = shifttable.GetRowCount(date.AddDays(cday));
                for (int carow = 0; carow < sRow; carow++)
                {
                    for (int ccol = 0; ccol < 24; ccol++)
                    {
                        // row runs across all seven days without resetting, matching the table's
                        // week-wide row numbering.
                        int sId = shifttable.GetShiftId(ccol, row);
                        if (sId != 0)
                        {
                            Worker worker = null;
                            var len = shifttable.GetShiftLength(sId);
                            // Sized by the stored length, so a 3-hour shift is 3 columns wide.
                            Polygon polygon = CreatePolygon(len * grid_width, GRID_HEIGHT);
                            polygon.Stroke = Brushes.DarkGray;
                            polygon.StrokeThickness = 2;
                            // A worker id above 0 selects the fill colour and adds a label;
                            // otherwise the fill is white with no label.
                            int wid = shifttable.GetWorkerId(sId);
                            if (wid > 0)
                            {
                                worker = WorkerMgr.GetWorkerById(wid);

                                polygon.Fill = color[worker.colorid];
                            }
                            else
                            {
                                polygon.Fill = Brushes.White;
                            }
                            // The shape is placed from the column and row where its id first
                            // appears, which is its start.
                            Canvas.SetLeft(polygon, ccol * grid_width + grid_start);
                            Canvas.SetTop(polygon, row * GRID_HEIGHT);
                            canvas.Children.Add(polygon);
                            shiftgraph.Add(sId, polygon);
                            if (wid > 0)
                            {
                                TextBlock tx = new TextBlock();
                                tx.FontSize = 14;
                                tx.Text = worker.name;
                                tx.Width = grid_width * len;
                                tx.TextAlignment = TextAlignment.Center;
                                Canvas.SetTop(tx, GRID_HEIGHT * row + text_offset);
                                Canvas.SetLeft(tx, grid_start + (grid_width) * ccol);
                                canvas.Children.Add(tx);
                                shiftgraph.Add(sId, tx);
                            }

                            // The scan jumps past the rest of this shift so it is drawn once: a
                            // shift at column 4 with length 3 resumes at column 7.
                            ccol = ccol + len - 1;
                        }
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// Switches between viewing and editing, with the edit side guarded by the AuthUser dialog
        /// and the whole command by the licence check.
        /// </summary>
        private void btnSchedule_Click(object sender, RoutedEventArgs e)
        {
            // Allowed when the copy is registered or its trial has not ended; the same test guards
            // printing and the other menus.
            if (Env.IsRegisterd()==true || (Env.IsTrialEnd()==false))
            {
                // Any edit state except a free drag in progress ends editing: the table is saved
                // and the context menu removed.
                if (draw_mode == DRAW_MODE.MakeShift || draw_mode == DRAW_MODE.MoveShift ||
                    draw_mode == DRAW_MODE.ResizeE || draw_mode == DRAW_MODE.ResizeW)
                {
                    btnSchedule.Content = "シフト表の編集";
                    txtHelp.Text = HELP_START;
                    draw_mode = DRAW_MODE.ViewMode;
                    shifttable.SaveShift();
                    canvas.ContextMenu = null;
                }
                else if (draw_mode == DRAW_MODE.ViewMode)
                {
                    // Editing starts only when the user passes the AuthUser dialog; the context
                    // menu is built at that point.
                    AuthUser au = new AuthUser();
                    au.ShowDialog();
                    if (au.IsAuthorized())
                    {
                        btnSchedule.Content = "編集終了";
                        draw_mode = DRAW_MODE.MakeShift;
                        txtHelp.Text = HELP_EDIT;
                        update_contextMenu();
                    }
                }
                else
                {
                    // Reached only in DrawShift, while a free drag is still open.
                    MessageBox.Show("シフト割り当てを終了してください");
                }
            }
            else
            {
                ShowLicenseMsg();
            }
        }

        /// <summary>
        /// Copies the database file to a chosen .sdf path after confirmation, refusing to overwrite
        /// a read-only file.
        /// </summary>
        private void menu_Backup(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("データベースのバックアップを行いますか？", "確認", MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "データベースファイル(*.sdf)|*.sdf";
                if (sfd.ShowDialog() == true)
                {
                    // An existing file is replaced only after a second confirmation.
                    if (File.Exists(sfd.FileName))
                    {
                        if (MessageBox.Show("ファイルを上書きしてよいですか？",
                                            "確認", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            MessageBox.Show("バックアップを中断します。");
                            return;
                        }
                        // A read-only target is refused before File.Copy, which is called with
                        // overwrite set to true.
                        FileAttributes fa=File.GetAttributes(sfd.FileName);
                        if((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            MessageBox.Show("ファイルが書き込み禁止になっています。\n他のファイルを選択して再度実行してください。");
                            return;
                        }
                    }
                    File.Copy(Env.DatabaseName, sfd.FileName, true);
                }
                else
                {
                    MessageBox.Show("バックアップがキャンセルされました。");
                }
            }
        }

        /// <summary>
        /// Replaces the database file with a chosen .sdf file and closes the window, so the
        /// restored data is read on the next start; unregistered copies are refused.
        /// </summary>
        private void menu_Restore(object sender, RoutedEventArgs e)
        {
            // Trial copies cannot restore at all.
            if (Env.IsRegisterd() != true)
            {
                MessageBox.Show("評価版では、データベースのリストアはできません。");
            }
            else
            {
                if (Env.IsRegisterd() || (Env.IsTrialEnd() == false))
                {
                    if (MessageBox.Show("データベースのリストアを行いますか？", "確認", MessageBoxButton.YesNo) ==
                        MessageBoxResult.Yes)
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Filter = "データベースファイル(*.sdf)|*.sdf";
                        if (ofd.ShowDialog() == true)
                        {
                            if (File.Exists(ofd.FileName))
                            {
                                FileAttributes fa = File.GetAttributes(ofd.FileName);
                                if ((fa & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    MessageBox.Show("ファイルが書き込み禁止になっています。\n書き込み許可に設定して再度実行していください。");
                                    return;
                                }
                            }
                            // Pending edits are written before the file is replaced.
                            shifttable.SaveShift();
                            File.Copy(ofd.FileName, Env.DatabaseName, true);

                            // The user is told to start the program again, and the window closes.
                            MessageBox.Show("プログラムを再起動してください。");
                            Close();
                        }
                        else
                        {
                            MessageBox.Show("バックアップがキャンセルされました。");
                        }
                    }
                }
                else
                {
                    ShowLicenseMsg();
                }
            }
        }

        /// <summary>
        /// Opens the settings menu after the AuthUser check, only in view mode, then reloads the
        /// week so the grid reflects the changes.
        /// </summary>
        private void menu_Setup(object sender, RoutedEventArgs e)
        {
            if (Env.IsRegisterd() || Env.IsTrialEnd() == false)
            {
                // Settings cannot be opened while editing.
                if (draw_mode == DRAW_MODE.ViewMode)
                {
                    AuthUser au = new AuthUser();
                    au.ShowDialog();
                    if (au.IsAuthorized())
                    {
                        SetupMenu sm = new SetupMenu();
                        sm.ShowDialog();
                        calendar_MouseDoubleClick(null, null);
                    }
                }
                else
                {
                    MessageBox.Show("編集を終了させてから、実行してください。");
                }
            }
            else
            {
                ShowLicenseMsg();
            }
        }

        private void menu_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the monthly view after the AuthUser check.
        /// </summary>
        private void menu_Monthly(object sender, RoutedEventArgs e)
        {
            if (Env.IsRegisterd() || Env.IsTrialEnd() == false)
            {
                AuthUser au = new AuthUser();
                au.ShowDialog();
                if (au.IsAuthorized())
                {
                    // The week is saved before the monthly view opens; the view is given no
                    // reference to shifttable.
                    shifttable.SaveShift();
                    MonthlyView mv = new MonthlyView();
                    mv.ShowDialog();
                }
            }
            else
            {
                ShowLicenseMsg();
            }
        }

        /// <summary>
        /// Opens the weekly view for the displayed week after the AuthUser check.
        /// </summary>
        private void menu_Weekly(object sender, RoutedEventArgs e)
        {
            if (Env.IsRegisterd() || Env.IsTrialEnd() == false)
            {
                AuthUser au = new AuthUser();
                au.ShowDialog();
                if (au.IsAuthorized())
                {
                    shifttable.SaveShift();
                    // The view gets seldate, the Monday of the displayed week.
                    WeeklyView wv = new WeeklyView(seldate);
                    wv.ShowDialog();
                }
            }
            else
            {
                ShowLicenseMsg();
            }
        }

        /// <summary>
        /// Saves when the window closes. A close started by Restore finds nothing left to save,
        /// because menu_Restore saves before the copy.
        /// </summary>
        private void close_button(object sender, System.ComponentModel.CancelEventArgs e)
        {
            shifttable.SaveShift();
        }

        /// <summary>
        /// Same order as the comboShift items, so a combo index selects its value; Free is the
        /// eighth, at index 7.
        /// </summary>
        private enum DRAW_SHIFT
        {
            Len2h,
            Len3h,
            Len4h,
            Len5h,
            Len6h,
            Len7h,
            Len8h,
            Free
        }

        /// <summary>
        /// ViewMode means no editing. MakeShift is idle editing; DrawShift, MoveShift, ResizeE and
        /// ResizeW last from mouse down to release and then return to MakeShift.
        /// </summary>
        private enum DRAW_MODE
        {
            ViewMode,
            MakeShift,
            DrawShift,
            MoveShift,
            ResizeE,
            ResizeW
        }

        /// <summary>
        /// Maps the selected combo index to a DRAW_SHIFT value.
        /// </summary>
        private void comboShift_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<DRAW_SHIFT> cdshft = new List<DRAW_SHIFT>() { DRAW_SHIFT.Len2h, DRAW_SHIFT.Len3h, DRAW_SHIFT.Len4h, DRAW_SHIFT.Len5h, DRAW_SHIFT.Len6h, DRAW_SHIFT.Len7h, DRAW_SHIFT.Len8h, DRAW_SHIFT.Free };
            // The list has eight entries for the eight combo items, so each index the combo can
            // select has a value.
            draw_shift = cdshft[comboShift.SelectedIndex];
        }

        /// <summary>
        /// Prints the displayed week on A4 portrait paper through the default print queue, one page
        /// per canvas built by MakeCanvasForPrint. On any exception the steps reached so far and
        /// the exception are written to a log on the desktop.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (Env.IsRegisterd() || Env.IsTrialEnd() == false)
            {
                // Each step appends a line before it runs, so the log shows how far printing got
                // before it failed.
                StringBuilder sbLog = new StringBuilder("StartLog\n");
                try
                {
                    sbLog.AppendLine("1: new LocalPrinterServer");
                    LocalPrintServer lps = new LocalPrintServer();
                    sbLog.AppendLine("2: getDefaultPrintQueue");
                    PrintQueue pq = lps.DefaultPrintQueue;
                    sbLog.AppendLine("3: SetPortrait");
                    PrintTicket pt = new PrintTicket();
                    pt.PageOrientation = PageOrientation.Portrait;
                    // The merged portrait ticket becomes the queue's user ticket, and the A4 merge
                    // below builds on it, so the final ticket has both settings.
                    PrintTicket vpt = pq.MergeAndValidatePrintTicket(pq.UserPrintTicket, pt).ValidatedPrintTicket;
                    pq.UserPrintTicket = vpt;
                    sbLog.AppendLine("4: SetPageMediaSize");
                    pt = new PrintTicket();
                    pt.PageMediaSize = new PageMediaSize(PageMediaSizeName.ISOA4);
                    // This ticket is used to find the printable area and to write the document.
                    vpt = pq.MergeAndValidatePrintTicket(pq.UserPrintTicket, pt).ValidatedPrintTicket;
                    sbLog.AppendLine("5: GetPageImageableArea");
                    // The page's printable area sets the size of every page and print canvas.
                    PageImageableArea area = pq.GetPrintCapabilities(vpt).PageImageableArea;
                    sbLog.AppendLine("6: area [" + area + "]");
                    sbLog.AppendLine("7: MakeCanvasForPrint");
                    MakeCanvasForPrint(area);
                    sbLog.AppendLine("8: Setup Printing");
                    FixedDocument fxd = new FixedDocument();
                    // Pages are as large as the printable area.
                    fxd.DocumentPaginator.PageSize = new Size(area.ExtentWidth, area.ExtentHeight);
                    sbLog.AppendLine("9: Looping");
                    // Each canvas goes onto its own fixed page at the top-left corner, and the
                    // page is measured and arranged before being added.
                    foreach (Canvas cvs in printCanvas)
                    {
                        FixedPage pag = new FixedPage();
                        FixedPage.SetLeft(cvs, 0);
                        FixedPage.SetTop(cvs, 0);
                        sbLog.AppendLine("10: PageContent");
                        PageContent pc = new PageContent();
                        pag.Width = area.ExtentWidth;
                        pag.Height = area.ExtentHeight;
                        sbLog.AppendLine("11: AddCanvas");
                        pag.Children.Add(cvs);
                        Size s = new Size(area.ExtentWidth, area.ExtentHeight);
                        pag.Measure(s);
                        // Arrange places the page at the printable area's origin.
                        pag.Arrange(new Rect(new Point(area.OriginWidth, area.OriginHeight), s));
                        pag.UpdateLayout();
                        sbLog.AppendLine("11: AddFixedPage");
                        ((IAddChild)pc).AddChild(pag);
                        fxd.Pages.Add(pc);
                    }
                    sbLog.AppendLine("12: CreateXpsDocumentWriter");
                    // The document is written with the validated ticket.
                    var docwriter = PrintQueue.CreateXpsDocumentWriter(pq);
                    sbLog.AppendLine("13: Write");
                    docwriter.Write(fxd, vpt);
                }
                catch (Exception ex)
                {
                    // The log goes to a text file on the desktop and the user is told printing
                    // failed.
                    using (StreamWriter logf = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PrinterLog.txt"))
                    {
                        logf.AutoFlush = true;
                        logf.WriteLine("Printing LogFile");
                        logf.Write(sbLog);
                        logf.WriteLine("Exception:[" + ex + "]");
                    }
                    MessageBox.Show("印刷処理に失敗しました。\nデスクトップ上に作成された「Printerlog.txt」を[support@taltevo.example]にメールしてください。");
                }
            }
            else
            {
                ShowLicenseMsg();
            }
        }

        /// <summary>
        /// Lays out the displayed week for print on a grid of 26 columns, two for labels and 24
        /// hours, by 37 rows, two for headers and 35 for shifts. A new page starts when the next
        /// day would not fit.
        /// </summary>
        private void MakeCanvasForPrint(PageImageableArea area)
        {
            DateTime pdate = seldate;

            printCanvas.Clear();

            // One unit of height and width per grid cell: a 720 by 1040 area gives about 27.7 by
            // 28.1 units.
            double h_Unit = area.ExtentHeight / 37.0;
            double w_Unit = area.ExtentWidth / 26.0;

            // npc asks for a new page before the next day; cvn is the index of the current page.
            bool npc = true;
            int cvn = 0;
            // tRow is the pixel top of the current day on the page, starting under the two header
            // rows.
            double tRow = h_Unit * 2;
            int tRow2 = 0;
            // shiftrow is the next grid row on the page, starting at 2 below the headers; after a
            // day it has grown by that day's row count.
            int shiftrow = 2;
            // tRow2 is the table row where the current day begins; tWRow is the table row at the
            // top of the current page, subtracted to turn table rows into page rows.
            int tWRow = 0;

            // The days run Monday to Sunday from seldate.
            for (int cday = 0; cday < 7; cday++)
            {
                #region day
                // A new page gets a border, the month title, the hour header with its lines, and
                // the two lines around the header.
                if (npc)
                {
                    printCanvas.Add(new Canvas());
                    printCanvas[cvn].Background = Brushes.Transparent;
                    printCanvas[cvn].Width = area.ExtentWidth;
                    printCanvas[cvn].Height = area.ExtentHeight;
                    Rectangle shape = new Rectangle();
                    shape.Width = printCanvas[cvn].Width;
                    shape.Height = printCanvas[cvn].Height;
                    shape.Stroke = Brushes.Black;
                    printCanvas[cvn].Children.Add(shape);
                    Canvas.SetTop(shape, 0);
                    Canvas.SetLeft(shape, 0);
                    TextBlock txt = new TextBlock();
                    txt.Text = seldate.ToString("yyyy年MM月のシフト表");
                    txt.Width = printCanvas[cvn].Width;
                    txt.TextAlignment = TextAlignment.Center;
                    txt.VerticalAlignment = VerticalAlignment.Bottom;
                    txt.FontSize = h_Unit * 0.8;
                    Canvas.SetTop(txt, 0);
                    Canvas.SetLeft(txt, 0);
                    printCanvas[cvn].Children.Add(txt);
                    // 27 lines bound the 26 columns; from column 2 on, a "1" in Env.BaseShift at
                    // that column's clock hour draws the line black.
                    for (int col = 0; col <= 26; col++)
                    {
                        Line vert_lineH = new Line();
                        vert_lineH.StrokeThickness = 0.5;
                        if (col >= 2 && Env.BaseShift.Substring((col - 2 + Env.DayStart) % 24, 1) == "1")
                        {
                            vert_lineH.Stroke = Brushes.Black;
                        }
                        else
                        {
                            vert_lineH.Stroke = Brushes.DarkGray;
                        }
                        vert_lineH.X1 = 0.0;
                        vert_lineH.X2 = 0.0;
                        vert_lineH.Y1 = h_Unit;
                        vert_lineH.Y2 = h_Unit * 2;
                        printCanvas[cvn].Children.Add(vert_lineH);
                        Canvas.SetLeft(vert_lineH, col * w_Unit);
                        Canvas.SetTop(vert_lineH, 0);
                    }
                    for (int col = 0; col < 24; col++)
                    {

                        TextBlock tbk = new TextBlock();
                        tbk.FontSize = 14;
                        int cntH2 = (col + Env.DayStart) % 24;
                        tbk.Text = cntH2.ToString();
                        tbk.Width = w_Unit;
                        tbk.Height = h_Unit;
                        tbk.VerticalAlignment = VerticalAlignment.Bottom;
                        tbk.TextAlignment = TextAlignment.Left;
                        // Hour labels start two columns in, past the date and weekday columns.
                        Canvas.SetTop(tbk, h_Unit + 10);
                        Canvas.SetLeft(tbk, (col + 2) * w_Unit);
                        printCanvas[cvn].Children.Add(tbk);
                    }

                    Line hori_line = new Line();
                    hori_line.Stroke = Brushes.Black;
                    hori_line.StrokeThickness = 0.5;
                    hori_line.X1 = 0;
                    hori_line.X2 = printCanvas[cvn].Width;
                    hori_line.Y1 = 0;
                    hori_line.Y2 = 0;
                    Canvas.SetLeft(hori_line, 0);
                    Canvas.SetTop(hori_line, h_Unit * 2);
                    printCanvas[cvn].Children.Add(hori_line);

                    hori_line = new Line();
                    hori_line.Stroke = Brushes.Black;
                    hori_line.StrokeThickness = 0.5;
                    hori_line.X1 = 0;
                    hori_line.X2 = printCanvas[cvn].Width;
                    hori_line.Y1 = 0;
                    hori_line.Y2 = 0;
                    Canvas.SetLeft(hori_line, 0);
                    Canvas.SetTop(hori_line, h_Unit);
                    printCanvas[cvn].Children.Add(hori_line);
                }

                string[] wdtext = { "月", "火", "水", "木", "金", "土", "日" };
                // Row count of this day, used for its label block and its row lines.
                int s0Row = shifttable.GetRowCount(seldate.AddDays(cday));
                TextBlock tbl1 = new TextBlock();
                tbl1.FontSize = 20;
                tbl1.Text = pdate.AddDays(cday).Day.ToString();
                tbl1.Width = w_Unit;
                tbl1.Height = h_Unit * s0Row;
                tbl1.TextAlignment = TextAlignment.Center;
                tbl1.VerticalAlignment = VerticalAlignment.Center;
                // Integer division puts the labels on the middle row: 3 rows give row 1 of the
                // block.
                Canvas.SetTop(tbl1, ((s0Row / 2) * h_Unit + tRow));
                Canvas.SetLeft(tbl1, 0);
                printCanvas[cvn].Children.Add(tbl1);


                TextBlock tbl = new TextBlock();
                tbl.FontSize = 20;
                tbl.Text = wdtext[cday];

                Holiday hol = Env.GetHoliday(seldate.AddDays(cday));
                // Sunday or a holiday gets a red weekday, as on screen.
                if (cday==6||hol.Desc!= null)
                {
                    tbl.Foreground = Brushes.Red;
                }
                else
                {
                    tbl.Foreground = Brushes.Black;
                }

                tbl.Width = w_Unit;
                tbl.TextAlignment = TextAlignment.Center;
                Canvas.SetTop(tbl, (s0Row / 2) * h_Unit + tRow);
                Canvas.SetLeft(tbl, w_Unit);
                printCanvas[cvn].Children.Add(tbl);

                if (hol.Desc != null)
                {
                    TextBlock tbh = new TextBlock();
                    tbh.Text = hol.Desc;
                    tbh.FontSize = 14;
                    tbh.Foreground = Brushes.Red;
                    tbh.TextAlignment = TextAlignment.Left;
                    // Holiday text goes one row below the label; an event goes one row lower still
                    // when a holiday is shown.
                    Canvas.SetTop(tbh, tRow + (s0Row / 2) * h_Unit + h_Unit);
                    Canvas.SetLeft(tbh, 0);
                    printCanvas[cvn].Children.Add(tbh);
                }
                Holiday evt = Env.GetEvent(seldate.AddDays(cday));
                if (evt.Desc != null)//イベントを表示
                {
                    TextBlock tbh = new TextBlock();
                    tbh.Text = evt.Desc;
                    tbh.FontSize = 14;
                    tbh.TextAlignment = TextAlignment.Left;
                    if (hol.Desc != null)//休日の下に表示
                    {
                        Canvas.SetTop(tbh, tRow + (s0Row / 2) * h_Unit + h_Unit * 2);
                    }
                    else
                    {
                        Canvas.SetTop(tbh, tRow + (s0Row / 2) * h_Unit + h_Unit);
                    }
                    Canvas.SetLeft(tbh, 0);
                    printCanvas[cvn].Children.Add(tbh);
                }
                // Column lines for the day's rows start at the current page row and are as tall as
                // the day.
                for (int col = 0; col <= 26; col++)
                {
                    Line vert_lineH = new Line();
                    vert_lineH.StrokeThickness = 0.5;
                    if (col >= 2 && Env.BaseShift.Substring((col - 2 + Env.DayStart) % 24, 1) == "1" )
                    {
                        vert_lineH.Stroke = Brushes.Black;
                    }
                    else
                    {
                        vert_lineH.Stroke = Brushes.DarkGray;
                    }
                    vert_lineH.X1 = 0.0;
                    vert_lineH.X2 = 0.0;
                    vert_lineH.Y1 = 0.0;
                    vert_lineH.Y2 = s0Row * h_Unit;
                    printCanvas[cvn].Children.Add(vert_lineH);
                    Canvas.SetLeft(vert_lineH, col * w_Unit);
                    Canvas.SetTop(vert_lineH, shiftrow * h_Unit);
                }
                // Grey lines between the day's rows, starting after the label columns.
                for (int i = 1; i < s0Row; i++)
                {

                    Line line = new Line();
                    line.Stroke = Brushes.DarkGray;
                    line.StrokeThickness = 0.5;
                    line.X1 = 0;
                    line.X2 = printCanvas[cvn].Width - w_Unit * 2;
                    line.Y1 = 0;
                    line.Y2 = 0;
                    Canvas.SetLeft(line, w_Unit * 2);
                    Canvas.SetTop(line, (shiftrow + 1) * h_Unit);
                    printCanvas[cvn].Children.Add(line);
                    shiftrow++;
                }

                Line line2 = new Line();
                line2.Stroke = Brushes.Black;
                line2.StrokeThickness = 0.5;
                line2.X1 = 0;
                line2.X2 = printCanvas[cvn].Width;
                line2.Y1 = 0;
                line2.Y2 = 0;
                Canvas.SetLeft(line2, 0);
                Canvas.SetTop(line2, (shiftrow + 1) * h_Unit);
                printCanvas[cvn].Children.Add(line2);
                shiftrow++;

                var color = Env.GetColorList();
                #region shifts

                // The table rows of this day run from tRow2 up to, but not including, tRow2 plus
                // its row count.
                for (int row = tRow2; row < shifttable.GetRowCount(seldate.AddDays(cday)) + tRow2; row++)
                {
                    for (int col = 0; col < 24; col++)
                    {
                        int sId = shifttable.GetShiftId(col, row);
                        if (sId != 0)
                        {
                            Worker worker = null;
                            var len = shifttable.GetShiftLength(sId);
                            // Shapes reuse CreatePolygon at the page's cell size.
                            Polygon polygon = CreatePolygon(len * w_Unit, h_Unit);
                            polygon.Stroke = Brushes.Black;
                            int wid = shifttable.GetWorkerId(sId);
                            if (wid > 0)
                            {
                                worker = WorkerMgr.GetWorkerById(wid);

                                polygon.Fill = color[worker.colorid];
                            }
                            else
                            {
                                polygon.Fill = Brushes.White;
                            }
                            Canvas.SetLeft(polygon, (col + 2) * w_Unit);
                            // Page row equals table row minus the page's first table row plus 2:
                            // on a page that starts at table row 30, row 33 prints on page row 5.
                            Canvas.SetTop(polygon, (row - tWRow + 2) * h_Unit);
                            printCanvas[cvn].Children.Add(polygon);
                            if (wid > 0)
                            {
                                TextBlock tx = new TextBlock();
                                tx.FontSize = 14;
                                tx.Text = worker.name;
                                tx.Width = w_Unit * len;
                                tx.TextAlignment = TextAlignment.Center;
                                Canvas.SetTop(tx, h_Unit * (row - tWRow + 2) + 5);
                                Canvas.SetLeft(tx, w_Unit * (col + 2));
                                printCanvas[cvn].Children.Add(tx);
                            }

                            // Skips the rest of the shift, as DrawGraph does.
                            col = col + len - 1;
                        }
                    }
                }
                #endregion

                tRow = tRow + s0Row * h_Unit;
                // The next day's rows start after this day's rows in the table.
                tRow2 = tRow2 + shifttable.GetRowCount(pdate.AddDays(cday));
                
                // A new page starts when the next day's rows would go past row 37: shiftrow 33
                // with a 5-row day gives 38. The last day never starts a new page.
                if (cday != 6 && shiftrow + shifttable.GetRowCount(pdate.AddDays(cday + 1)) > 37)
                {
                    npc = true;
                    shiftrow = 2;
                    cvn++;
                    tWRow = tRow2;
                    tRow = h_Unit * 2;
                }
                else
                {
                    // The next day continues on the same page, under this one.
                    npc = false;
                }
                #endregion
            }
        }

        /// <summary>
        /// Shows the version dialog.
        /// </summary>
        private void menuVersion_Click(object sender, RoutedEventArgs e)
        {
            VersionDlg vd = new VersionDlg();
            vd.ShowDialog();
        }

        /// <summary>
        /// Lets the user choose a JPG or GIF picture, shows it, and stores its path so OnLoad loads
        /// it on the next start.
        /// </summary>
        private void imagePicture_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Image File(*.jpg)|*.jpg|Image File(*.gif)|*.gif";
            if (ofd.ShowDialog() == true)
            {
                imagePicture.Source = new BitmapImage(new Uri(ofd.FileName));
                // The path is saved through Env at once.
                Env.ImagePath = ofd.FileName;
                Env.save();
            }
        }

        private void menu_Register(object sender, RoutedEventArgs e)
        {
            Register rg = new Register();
            rg.ShowDialog();
        }

        /// <summary>
        /// Keeps the canvas in step with the scroll viewer and redraws it from the current table
        /// without reloading.
        /// </summary>
        private void scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Ignored until OnLoad has finished.
            if (OnLoadFinished)
            {
                // The canvas width changes by the same amount as the viewer: shrinking the viewer
                // from 1200 to 1000 pixels makes the canvas 200 pixels narrower. DrawGrid then
                // recomputes the column width.
                canvas.Width -= e.PreviousSize.Width - e.NewSize.Width;
                DrawGrid(seldate);
                DrawGraph(seldate);
            }
        }

        private void MenuSupport_Click(object sender, RoutedEventArgs e)
        {
            support sp = new support();
            sp.ShowDialog();
        }

        /// <summary>
        /// None is the resting state; Single, Day and Week tell menu_Paste and DoPaste how to read
        /// CopyShiftInfo.
        /// </summary>
        public enum COPY_MODE
        {
            Single,
            Day,
            Week,
            None
        }
    }
}
