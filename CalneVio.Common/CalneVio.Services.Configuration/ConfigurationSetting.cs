using System;
using System.ComponentModel;
using System.Globalization;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// A named setting. Its value is kept as invariant text; a value set is pending until Commit,
    /// and only committed values are saved.
    /// </summary>
    public class ConfigurationSetting
    {
        private string _pendingValue;
        private bool _pending;

        internal ConfigurationSetting(string name, string value)
        {
            Name = name;
            OriginalValue = value;
        }

        public string Name { get; private set; }

        /// <summary>The committed value.</summary>
        public string OriginalValue { get; private set; }

        public bool HasPendingValue
        {
            get { return _pending; }
        }

        public T GetValue<T>()
        {
            return GetValue(default(T));
        }

        /// <summary>The pending value, else the committed one, as T; the default when there is none or it does not convert.</summary>
        public T GetValue<T>(T defaultValue)
        {
            string text = _pending ? _pendingValue : OriginalValue;
            if (text == null)
            {
                return defaultValue;
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(T value)
        {
            _pendingValue = ToText(value);
            _pending = true;
        }

        public void Commit()
        {
            if (_pending)
            {
                OriginalValue = _pendingValue;
                _pending = false;
            }
        }

        internal static string ToText(object value)
        {
            return value == null ? null : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }
    }
}
