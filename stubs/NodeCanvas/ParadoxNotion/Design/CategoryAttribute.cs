// Stand-in for ParadoxNotion.Design.CategoryAttribute: the editor menu category of a task (no editor here).
using System;

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public readonly string category;

        public CategoryAttribute(string category) => this.category = category;
    }
}
