/*
 * Collects the messages of a device switch operation, each tagged as a success, a warning or an
 * error. HasErrors is true once any error item is present.
 */
using System.Collections.Generic;

namespace CalneVio.Common.Models
{
    /// <summary>What a device switch operation reports: what succeeded, what to warn of, what failed.</summary>
    public class DeviceSwitchOperationResult
    {
        public enum ItemType
        {
            Successful,
            Warning,
            Error
        }

        public class Item
        {
            public Item(ItemType type, string message)
            {
                Type = type;
                Message = message;
            }

            public ItemType Type { get; private set; }
            public string Message { get; private set; }
        }

        public DeviceSwitchOperationResult()
        {
            Items = new List<Item>();
        }

        public List<Item> Items { get; private set; }

        public bool HasErrors
        {
            get { return Items.Exists(i => i.Type == ItemType.Error); }
        }

        /// <summary>
        /// Returns this result so calls can chain: result.Add(Warning, a).Add(Error, b) leaves two
        /// items and makes HasErrors true.
        /// </summary>
        public DeviceSwitchOperationResult Add(ItemType type, string message)
        {
            Items.Add(new Item(type, message));
            return this;
        }
    }
}
