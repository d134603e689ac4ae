// Stand-in for the trading platform's API (the platform can't be had here): the attributes by which
// a plug-in describes itself and its data to the platform.
using System;

namespace InteractiveData.eSignalDesktop.Trading.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public bool MultilegOrdersSupported { get; set; }
        public bool DataStreamingSupported { get; set; }
        public string EntitlementBit { get; set; }
        public bool AreOrderIDsPermanent { get; set; }
        public bool SupportOfMMSShouldBeEnabled { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SupportedSymbolTypesAttribute : Attribute
    {
        public SupportedSymbolTypesAttribute(params SymbolType[] types) { Types = types; }

        public SymbolType[] Types { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SupportedMultilegOrderActionsAttribute : Attribute
    {
        public SupportedMultilegOrderActionsAttribute(params OrderAction[] actions) { Actions = actions; }

        public OrderAction[] Actions { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
    }

    /// <summary>
    /// A value shown beside the standard fields, under its key and title.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomFieldAttribute : Attribute
    {
        public CustomFieldAttribute(string key, string title)
        {
            Key = key;
            Title = title;
        }

        public string Key { get; private set; }
        public string Title { get; private set; }
        public FormatType Format { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OrderInputsAttribute : Attribute
    {
        public OrderInputsAttribute(params string[] inputs) { Inputs = inputs; }

        public string[] Inputs { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OrderDefaultsAttribute : Attribute
    {
        public OrderDefaultsAttribute(params string[] inputs) { Inputs = inputs; }

        public string[] Inputs { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MultilegOrderInputsAttribute : Attribute
    {
        public MultilegOrderInputsAttribute(params string[] inputs) { Inputs = inputs; }

        public string[] Inputs { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OrderExpiryAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OrderTimeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OrderGoodTillDateAttribute : Attribute
    {
    }
}
