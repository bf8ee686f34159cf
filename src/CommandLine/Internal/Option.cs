namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// A command line option, given as -name or --longName, which may take an argument.
    /// </summary>
    public class Option
    {
        public string Name { get; }

        public string LongName { get; }

        public string Description { get; }

        /// <summary>
        /// The name of the option's argument, or null when the option takes none.
        /// </summary>
        public string ArgName { get; private set; }

        public bool ArgRequired { get; private set; }

        public Option(string name, string longName, string description)
        {
            Name = name;
            LongName = longName;
            Description = description;
        }

        public Option AddArg(string argName, bool required)
        {
            ArgName = argName;
            ArgRequired = required;
            return this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
