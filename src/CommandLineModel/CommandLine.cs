using System;

namespace ZalveRo.CommandLineModel
{
    /// <summary>The arguments given to the program, each in the form -name=value</summary>
    public class CommandLine
    {
        #region Methods
        /// <summary>The value of the argument -name=value, null when there is none</summary>
        public static string GetParameter(string name)
        {
            string prefix = "-" + name + "=";
            foreach (string argument in System.Environment.GetCommandLineArgs())
            {
                if (argument.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return argument.Substring(prefix.Length);
                }
            }
            return null;
        }
        #endregion //methods
    }
}
