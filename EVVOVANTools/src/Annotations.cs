/*
 * Attributes that only hold the values passed to their constructors. AnnotationClass and
 * DomainAnnotation mark classes, while ConfigurationAnnotation and OptionAnnotation mark fields;
 * nothing in this file reads them.
 */
using System;

namespace EVVOVANTools
{
    /// <summary>
    /// Base of a program's ConfigOptions: nested [DomainAnnotation] classes whose annotated fields
    /// describe the ini settings.
    /// </summary>
    public class BaseConfigOptions
    {
    }
}

namespace EVVOVANTools.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AnnotationClass : Attribute
    {
        public String name;
        public String description;
        public bool multipleInstances;

        /// <summary>
        /// The two-argument form sets multipleInstances to false.
        /// </summary>
        public AnnotationClass(String name, String description) : this(name, description, false)
        {
        }

        public AnnotationClass(String name, String description, bool multipleInstances)
        {
            this.name = name;
            this.description = description;
            this.multipleInstances = multipleInstances;
        }
    }

    /// <summary>
    /// A marker with no members: only its presence on a class carries meaning.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DomainAnnotation : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ConfigurationAnnotation : Attribute
    {
        public enum ConfigType
        {
            /// <summary>
            /// Names are used as they stand; several differ only in case, and each is a separate
            /// value.
            /// </summary>
            file, file_directory, number, Int, INT, INT_NUMERIC, Pipe, STRING, URL, PASSWORD, MULTIPLE_CHOICE, LIST_ARRAY, USER_DEFINED_VALUE
        }

        public ConfigType type;
        public Object defaultValue;
        public bool multiValued;
        public String label;
        public String help;

        /// <summary>
        /// The four-argument form sets multiValued to false.
        /// </summary>
        public ConfigurationAnnotation(ConfigType type, Object defaultValue, String label, String help) : this(type, defaultValue, false, label, help)
        {
        }

        public ConfigurationAnnotation(ConfigType type, Object defaultValue, bool multiValued, String label, String help)
        {
            this.type = type;
            this.defaultValue = defaultValue;
            this.multiValued = multiValued;
            this.label = label;
            this.help = help;
        }
    }

    /// <summary>
    /// AllowMultiple lets one field carry several of these, each with its own option string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class OptionAnnotation : Attribute
    {
        public String option;

        public OptionAnnotation(String option)
        {
            this.option = option;
        }
    }
}
