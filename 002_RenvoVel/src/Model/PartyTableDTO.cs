/*
 * Represents one table assigned to a party, with its area and a selection flag for binding.
 * Equality and hashing use only TableId, so two instances for the same table match in collections
 * and lookups whatever their other fields hold. Setting TableArea keeps TableAreaId in step with
 * the chosen area.
 */
namespace RenvoVel.Model {
    using System;

    public class PartyTableDTO : BaseDTO {

        private bool _isSelected;
        private Nullable<bool> _isDeleted;
        private TableAreaDTO _tableArea;
        
        public Nullable<System.Guid> TableId { get; set; }

        public Nullable<System.Guid> PartyId { get; set; }
        
        public string Name { get; set; }
        
        public Nullable<int> PartyTableStatusId { get; set; }
        
        public Nullable<System.Guid> TableAreaId { get; set; }
        
        public string AreaName { get; set; }

        /// <summary>
        /// Raises its notification, then copies the area's Id into TableAreaId, or null when
        /// cleared; AreaName is left as it was.
        /// </summary>
        public TableAreaDTO TableArea {
            get => _tableArea;
            set {
                _tableArea = value;
                RaisePropertyChanged("TableArea");
                if(_tableArea == null) {
                    TableAreaId = null;
                } else {
                    TableAreaId = _tableArea.Id;
                }
            }
        }

        /// <summary>
        /// A null argument or any object that is not a PartyTableDTO is unequal; two tables with a
        /// null TableId compare equal.
        /// </summary>
        public override bool Equals(object obj) {
            var partyTable = obj as PartyTableDTO;
            if(partyTable == null) {
                return false;
            }

            return this.TableId == partyTable.TableId;
        }

        /// <summary>
        /// Hashes only TableId to match Equals, and a null TableId hashes as 0, so changing TableId
        /// while the object is a set member or dictionary key strands it.
        /// </summary>
        public override int GetHashCode() {
            return this.TableId.GetHashCode();
        }

        public bool IsSelected {
            get => _isSelected;
            set {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public Nullable<bool> IsOriginal { get; set; }
        
        public Nullable<bool> IsDeleted {
            get => _isDeleted;
            set {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
            }
        }
    }
}
