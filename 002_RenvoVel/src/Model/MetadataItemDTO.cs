/*
 * Holds one metadata item (id, system flag, name, value, order) as a bindable object: its setters
 * raise change notifications through the base class, and DisplayName is derived from id, order and
 * name. ToJObject turns the stored values into a JSON object.
 */
using Newtonsoft.Json.Linq;

namespace RenvoVel.Model
{
    public class MetadataItemDTO : BaseDTO
    {
        private long? _itemId;
        private string _itemName;
        private string _itemValue;
        private int? _itemOrder;

        #region JSON

        public JObject ToJObject()
        {
            // The anonymous type's member names become the JSON keys, null values are written as
            // JSON nulls, and DisplayName is left out.
            return JObject.FromObject(new
            {
                this.ItemId,
                this.IsSystem,
                this.ItemName,
                this.ItemValue,
                this.ItemOrder
            });
        }

        #endregion

        #region Properties

        /// <summary>
        /// DisplayName is computed from ItemId, so changing ItemId raises it too.
        /// </summary>
        public long? ItemId
        {
            get
            {
                return _itemId;
            }
            set
            {
                _itemId = value;
                RaisePropertyChanged("ItemId");
                RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Unlike the other properties, setting this raises no change notification.
        /// </summary>
        public bool? IsSystem { get; set; }

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                _itemName = value;
                RaisePropertyChanged("ItemName");
                RaisePropertyChanged("DisplayName");
            
            }
        }

        public string ItemValue
        {
            get
            {
                return _itemValue;
            }
            set
            {
                _itemValue = value;
                // ItemValue has no part in DisplayName, so only its own notification is raised.
                RaisePropertyChanged("ItemValue");
            }
        }

        public int? ItemOrder
        {
            get
            {
                return _itemOrder;
            }
            set
            {
                _itemOrder = value;
                RaisePropertyChanged("ItemOrder");
                RaisePropertyChanged("DisplayName");
            }
        }


        public string DisplayName
        {
            get
            {
                // An ItemId of -1 shows the order instead: id -1, order 3, name "Size" gives "(3)
                // Size". Id 42 gives "(42) Size", and a null id gives "() Size".
                return "(" + (ItemId == -1 ? ItemOrder : ItemId) + ") " + ItemName;
            }
        }

        #endregion
    }
}
