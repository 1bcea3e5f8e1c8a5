namespace UI.Setup
{
    /// <summary>
    /// One database object as the lists hand it out: its name and the T-SQL batch that creates,
    /// seeds or drops it.
    /// </summary>
    public class DatabaseObjectInfo
    {
        public DatabaseObjectInfo(string name, string script)
        {
            Name = name;
            Script = script;
        }

        public string Name { get; }

        public string Script { get; }
    }
}
