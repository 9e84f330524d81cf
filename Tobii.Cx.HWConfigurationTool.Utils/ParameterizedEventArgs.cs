using System;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    /// <summary>
    /// Event data that is one value.
    /// </summary>
    public class ParameterizedEventArgs<T> : EventArgs
    {
        public ParameterizedEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
