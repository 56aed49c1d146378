/*
 * Wraps one registry value under a key path in the given hive. The constructor reads the value
 * once, so later changes made outside this object are not seen. SetValue changes only the
 * in-memory Value until Save writes it, and Delete removes both the stored value and the in-memory
 * one.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// A setting kept as a registry value: read at creation (the default when absent), changed with
    /// SetValue, written with Save, removed with Delete.
    /// </summary>
    public class RegistryEntry
    {
        private readonly string _keyPath;
        private readonly string _valueName;
        private readonly RegistryKey _hive;

        public RegistryEntry(string keyPath, string valueName, object defaultValue, string name, RegistryKey hive)
        {
            _keyPath = keyPath;
            _valueName = valueName;
            _hive = hive;
            Name = name;
            using (RegistryKey key = hive.OpenSubKey(keyPath))
            {
                // A missing key and a missing value both give null here, and the default then
                // takes its place.
                Value = key == null ? null : key.GetValue(valueName);
            }
            if (Value == null)
            {
                Value = defaultValue;
            }
        }

        public string Name { get; private set; }

        /// <summary>The value read or set; null when there is none.</summary>
        public object Value { get; private set; }

        public T GetValue<T>()
        {
            if (Value == null)
            {
                return default(T);
            }
            // A value already of type T is returned as it is. Any other value goes through its
            // invariant text, so a stored string "True" read as bool gives true. Text that does
            // not convert throws, because nothing here catches it.
            if (Value is T)
            {
                return (T)Value;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public void SetValue<T>(T value)
        {
            Value = value;
        }

        public void Save()
        {
            // After Delete or a null SetValue, Save writes nothing, so the value stays absent from
            // the registry.
            if (Value == null)
            {
                return;
            }
            // CreateSubKey opens the key, or creates the whole path when it is missing.
            using (RegistryKey key = _hive.CreateSubKey(_keyPath))
            {
                key.SetValue(_valueName, Value);
            }
        }

        public void Delete()
        {
            using (RegistryKey key = _hive.OpenSubKey(_keyPath, true))
            {
                // DeleteValue is called only when the value exists, since the single-argument
                // overload throws for a missing value.
                if (key != null && key.GetValue(_valueName) != null)
                {
                    key.DeleteValue(_valueName);
                }
            }
            Value = null;
        }
    }
}
