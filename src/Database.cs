/*
 * Maps the program's tables onto a LINQ to SQL data context. Each Table property calls GetTable
 * for its entity class, and the classes below describe columns through Column attributes, with the
 * key columns marked IsPrimaryKey. Callers such as ShiftTable and SetupEnv create a new Database
 * from Env.DatabaseName, query a table, and, when they write, queue inserts or deletes and call
 * SubmitChanges on that same instance.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ShiftWork
{
    /// <summary>
    /// データベース（Database.sdf）
    /// </summary>
    public class Database : DataContext
    {
        /// <summary>
        /// The string is handed unchanged to DataContext, which accepts either a database file path
        /// or a connection string.
        /// </summary>
        public Database(string fileOrServerOrConnection) : base(fileOrServerOrConnection) { }

        /// <summary>
        /// Queries and InsertOnSubmit or DeleteAllOnSubmit calls made through these properties
        /// belong to this context, so they reach the database only when this instance's
        /// SubmitChanges runs, as in ShiftTable.SaveShift.
        /// </summary>
        public Table<Workers> Workers { get { return GetTable<Workers>(); } }
        public Table<Shifts> Shifts { get { return GetTable<Shifts>(); } }
        public Table<Users> Users { get { return GetTable<Users>(); } }
        public Table<Sequence> Sequence { get { return GetTable<Sequence>(); } }
        public Table<System_env> System_env { get { return GetTable<System_env>(); } }
        public Table<Holiday> Holiday { get { return GetTable<Holiday>(); } }
    }

    /// <summary>
    /// 従業員
    /// </summary>
    [Table]
    public class Workers
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string Name { get; set; }
        [Column] public bool Enable { get; set; }
        [Column] public int Jikyu { get; set; }
        [Column] public int Color { get; set; }
        [Column] public int Age { get; set; }
        [Column] public string ImagePath { get; set; }
        /// <summary>
        /// Nullable, so a worker row may carry no order number at all.
        /// </summary>
        [Column] public int? OrderNum { get; set; }
    }

    /// <summary>
    /// シフト（Start は時刻、Row はその日の中の行）
    /// </summary>
    [Table]
    public class Shifts
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public DateTime Date { get; set; }
        /// <summary>
        /// Hour of day at which the shift starts; ShiftTable writes it as (column + Env.DayStart) %
        /// 24 and reads it back with the inverse.
        /// </summary>
        [Column] public int Start { get; set; }
        [Column] public int Len { get; set; }
        [Column] public int Row { get; set; }
        /// <summary>
        /// Null means no worker is assigned; ShiftTable keeps this as 0 in memory and writes 0 back
        /// as null.
        /// </summary>
        [Column] public int? WorkerID { get; set; }
        /// <summary>
        /// Written by ShiftTable.SaveShift from Env.CalcCost, so it matches the shift as it was at
        /// the last save.
        /// </summary>
        [Column] public int Cost { get; set; }
    }

    /// <summary>
    /// 管理ユーザ
    /// </summary>
    [Table]
    public class Users
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public string Name { get; set; }
        [Column] public string Password { get; set; }
    }

    /// <summary>
    /// シーケンス（0:ユーザID 1:シフトID）
    /// </summary>
    [Table]
    public class Sequence
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public int Value { get; set; }
    }

    /// <summary>
    /// 環境設定の初期値
    /// </summary>
    [Table]
    public class System_env
    {
        [Column(IsPrimaryKey = true)] public int ID { get; set; }
        [Column] public int Hyojyuntanka { get; set; }
        [Column] public int Shinyawarimashi { get; set; }
        [Column] public int Shimebi { get; set; }
        [Column] public bool Soucho { get; set; }
        [Column] public int? SouchoStart { get; set; }
        [Column] public int? SouchoEnd { get; set; }
        [Column] public int? SouchoRitsu { get; set; }
        [Column] public int? SouchoGaku { get; set; }
        [Column] public string ImagePath { get; set; }
        [Column] public int MaxRow { get; set; }
        [Column] public DateTime? FirstExecute { get; set; }
        [Column] public string FirstHash { get; set; }
        [Column] public string Serial { get; set; }
        [Column] public string SerialHash { get; set; }
    }

    /// <summary>
    /// 休日とイベント
    /// </summary>
    [Table]
    public class Holiday
    {
        /// <summary>
        /// Date and Event together form the key, so one date may hold one holiday row and one event
        /// row, but not two rows of the same kind.
        /// </summary>
        [Column(IsPrimaryKey = true)] public DateTime Date { get; set; }
        [Column] public string Desc { get; set; }
        [Column(IsPrimaryKey = true)] public bool Event { get; set; }
    }
}
