namespace Jalsalix.Debugger
{
    using System;

    /// <summary>
    /// A attribute describing a configuration option that could be defined in config file or passed via command line.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigOptionSpecificationAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigOptionSpecificationAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the config option.</param>
        /// <param name="description">The description of the config option.</param>
        /// <param name="allowedValues">The allowed values.</param>
        public ConfigOptionSpecificationAttribute(string name, string description, params string[] allowedValues)
        {
            // The params array is never null: with no allowed values given it is empty, so callers
            // must test Length as well as null.
            this.Name = name;
            this.Description = description;
            // Boolean options still list "true" and "false" here, so the usage text shows them
            // from this list rather than from the bool fallback.
            this.AllowedValues = allowedValues;
        }


        /// <summary>
        /// Gets the name of the config option.
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// Gets the description of the config option.
        /// </summary>
        public string Description { get; }


        /// <summary>
        /// Gets the allowed values or null if arbitrary value of the property is allowed.
        /// </summary>
        public string[] AllowedValues { get; }
    }
}
