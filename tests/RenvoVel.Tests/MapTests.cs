using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using Xunit;

namespace RenvoVel.Tests
{
    /// <summary>
    /// The edit screens keep a copy made by SerializerHelper.Map as the baseline their changes
    /// are found against, so the copy must not share its lists with the edited object.
    /// </summary>
    public class MapTests
    {
        [Fact]
        public void MetadataDeepCopy_EditOfAnItem_IsFoundAgainstTheStoredList()
        {
            var stored = new MetadataDTO
            {
                Id = Guid.NewGuid(),
                MetadataId = "2",
                MetadataItems = new ObservableCollection<MetadataItemDTO> { new MetadataItemDTO { ItemId = 1, ItemName = "Birthday" } }
            };

            var copy = stored.DeepCopy();
            copy.MetadataItems[0].ItemName = "Wedding";

            // If the copy shared its items with stored, the rename would show on both sides and
            // Except would find nothing. One changed item proves the lists are separate.
            var changed = copy.MetadataItems.Except(stored.MetadataItems, EqualityHelper.MetadataItemsEqualityComparer.Instance).ToList();
            Assert.Equal("Wedding", Assert.Single(changed).ItemName);
            Assert.Equal("Birthday", stored.MetadataItems[0].ItemName);
        }

        [Fact]
        public void PartyBaseline_PatronAddedAfterMap_IsSentAsTheOnlyChange()
        {
            var party = new PartyDTO
            {
                Title = "Smith",
                Patrons = new ObservableCollection<PartyPatronDTO>(),
                Tables = new List<PartyTableDTO>(),
                PartyAttributes = new List<PartyAttributeDTO>()
            };
            var orgParty = new PartyDTO();
            // The baseline is taken before the patron is added, so the two differ only in Patrons.
            SerializerHelper.Map(party, orgParty);

            var patronId = Guid.NewGuid();
            party.Patrons.Add(new PartyPatronDTO { PatronId = patronId, Name = "Ann" });

            Assert.False(EqualityHelper.PartyEqualityComparer.Instance.Equals(party, orgParty));
            var changes = party.ToServerModel(orgParty);
            // Title, Tables and PartyAttributes match the baseline, so Patrons is the only
            // property sent.
            Assert.Equal(new[] { "Patrons" }, changes.Properties().Select(x => x.Name));
            Assert.Equal(patronId, (Guid)changes["Patrons"][0]["PatronId"]);
        }
    }
}
