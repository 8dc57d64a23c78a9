/*
 * Marks a class as a report section and gives it a lookup key, "Category.Name", used by the
 * section factory. OrderIndex defaults to int.MaxValue, so unordered sections sort last.
 */
using System;
namespace CPSProUI.ReportControls
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ReportSectionAttribute : Attribute
    {
        public ReportSectionAttribute(string category, string name)
        {
            Category = category;
            Name = name;
            IconSource = "";
            OrderIndex = int.MaxValue;
        }
        public string IconSource { get; set; }
        public int OrderIndex { get; set; }
        public string Category { get; private set; }
        public string Name { get; private set; }
        public string FullName
        {
            get
            {
                return Category + "." + Name;
            }
        }
    }
}
