namespace _80km数据库备份
{
    /// <summary>
    /// Settings read from the JSON file named after the program.
    /// </summary>
    public   class AppConfig
    {
        public bool Enabled { set; get; }
    }
}
