// Stand-in for the Tekla Structures Open API (Tekla.Structures.Plugins), which needs a running
// Tekla Structures.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tekla.Structures.Plugins
{
    public abstract class PluginBase
    {
        public enum SymbolVisibility { Invisible }

        public abstract List<InputDefinition> DefineInput();
        public abstract bool Run(List<InputDefinition> Input);

        // A dialog field with no value reaches the plug-in as this "not set" marker.
        protected static bool IsDefaultValue(int value) { return value == int.MinValue; }
        protected static bool IsDefaultValue(double value) { return value == int.MinValue; }
        protected static bool IsDefaultValue(string value) { return value == ""; }
    }

    public class InputDefinition
    {
        private readonly object input;

        public InputDefinition(ArrayList points) { input = points; }

        public object GetInput() { return input; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginUserInterfaceAttribute : Attribute
    {
        public PluginUserInterfaceAttribute(string description) { Description = description; }
        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginSymbolVisiblityAttribute : Attribute
    {
        public PluginSymbolVisiblityAttribute(PluginBase.SymbolVisibility visibility) { Visibility = visibility; }
        public PluginBase.SymbolVisibility Visibility { get; private set; }
    }

    /// <summary>Names the dialog attribute that the host puts into this field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StructuresFieldAttribute : Attribute
    {
        public StructuresFieldAttribute(string attributeName) { AttributeName = attributeName; }
        public string AttributeName { get; private set; }
    }
}
