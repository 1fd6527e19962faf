/*
 * Holds one staff member's record in memory. WorkerMgr builds it from a database row in
 * LoadWorkers and copies its properties back onto a row when adding or updating, so each property
 * matches one stored column.
 */
using System.Windows;

namespace ShiftWork
{
    class Worker
    {
        private int _id;
        private string _name;
        private bool _enable;
        private int _jikyu;
        private int _color;
        private int _age;
        private string _image;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool enable
        {
            get { return _enable; }
            set { _enable = value; }
        }
 
        public int jikyu
        {
            get { return _jikyu; }    
            set { _jikyu = value; }
        }

        /// <summary>
        /// Reads and writes the _color field. WorkerMgr stores this value in the row's Color
        /// column.
        /// </summary>
        public int colorid
        {
            get { return _color; }
            set { _color = value; }
        }

        public int age
        {
            get { return _age; }
            set { _age = value; }
        }

        public string imagepath
        {
            get { return _image; }
            set { _image = value; }
        }

        /// <summary>
        /// Builds a blank record with an empty name, disabled state and no image path. jikyu is not
        /// set here and keeps the int default of 0.
        /// </summary>
        public Worker()
        {
            this.id = 0;
            this.name = "";
            this.enable = false;
            this.colorid = 0;
            this.age = 0;
            this.imagepath = null;
        }

        /// <summary>
        /// Arguments follow the order in which WorkerMgr.LoadWorkers passes the row columns, with
        /// Jikyu before Color. Swapping two int arguments still compiles but stores the values in
        /// the wrong fields.
        /// </summary>
        public Worker(int Id, string Name, bool Enable, int Jikyu, int Color,int Age,string image)
        {
            this.id = Id;
            this.name = Name;
            this.enable = Enable;
            this.jikyu = Jikyu;
            this.colorid = Color;
            this.age = Age;
            this.imagepath =image;
        }
    }
}
