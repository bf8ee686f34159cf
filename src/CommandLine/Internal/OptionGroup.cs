using System.Collections.Generic;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Options that exclude each other: at most one of a group may be given.
    /// </summary>
    public class OptionGroup
    {
        public List<Option> Options { get; } = new List<Option>();

        public OptionGroup CreateGroup(params Option[] options)
        {
            Options.AddRange(options);
            return this;
        }
    }
}
