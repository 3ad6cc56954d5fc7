// Stand-in for Odin Inspector (Sirenix.OdinInspector): the inspector attributes on src/'s assets,
// which change nothing at run time, and the labelled value lists that its dropdown helpers build.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public class ValueDropdownList<T> : List<KeyValuePair<string, T>>
    {
        public void Add(string text, T value) => Add(new KeyValuePair<string, T>(text, value));
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ValidateInputAttribute : Attribute
    {
        public ValidateInputAttribute(string condition, string defaultMessage) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) { }
    }
}
