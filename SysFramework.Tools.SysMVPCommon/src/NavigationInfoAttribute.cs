/*
 * Defines a class-only attribute that records a name and a parent container string for the class
 * it decorates.
 */
namespace SysFramework.Tools.SysMVPCommon
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class NavigationInfoAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are stored as given, with no check for null or empty values.
        /// </summary>
        public NavigationInfoAttribute(string name, string parentcontainer)
        {
            this.Name = name;
            this.ParentContainer = parentcontainer;
        }

        public string Name { get; set; }

        public string ParentContainer { get; set; }
    }
}
