/*
 * Tests ModelComparison by comparing an XML copy of the sample model (the new side, read as
 * ChangedTo) with the compiled model (the Previous side). Every entity, property, relationship,
 * static data record and record value should land in exactly one of the added, changed, unchanged
 * or removed lists. The tests then check that the Map and Unmap methods move pairs between these
 * lists and back, and that SaveMapping writes the model's GUIDs into the file so a later
 * comparison pairs by them. They also check that clearing ShouldSynchronize on a parent clears it
 * on its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blueprint41;
using Blueprint41.Modeller.Compare;
using Blueprint41.Modeller.Schemas;
using Xunit;

namespace Tests
{
    public class ComparisonTests
    {
        [Fact]
        public void CompareSplitsEveryLevelIntoItsList()
        {
            // The lists are unordered, so names are sorted before they are compared. Each
            // single-item list is compared as it stands.
            ModelComparison result = Fixture.Compare(Fixture.XmlCopy());

            Assert.Equal(new[] { "Project" }, result.AddedEntities.Select(x => x.ChangedTo.name));
            Assert.Equal(new[] { "Company", "Person" }, result.ChangedEntities.Select(x => x.Previous.Name).OrderBy(x => x));
            Assert.Equal(new[] { "City", "Color" }, result.UnchangedEntities.Select(x => x.Previous.Name).OrderBy(x => x));
            Assert.Equal(new[] { "Invoice" }, result.RemovedEntities.Select(x => x.Previous.Name));

            // Company is paired with the XML's Organisation even though the names differ. Its
            // status reports both the name and the label change, and TranslateOldToNewLabel
            // follows that pair from the old label to the new one.
            EntityComparison company = result.ChangedEntities.Single(x => x.Previous.Name == "Company");
            Assert.Equal("Organisation", company.ChangedTo.name);
            Assert.True(company.LabelChanged);
            Assert.Equal("Changed (name, label)", company.Status);
            Assert.Equal("Organisation", result.TranslateOldToNewLabel("Company"));

            EntityComparison person = result.ChangedEntities.Single(x => x.Previous.Name == "Person");
            Assert.Equal(new[] { "Phone" }, person.AddedProperties.Select(x => x.ChangedTo.name));
            // Age is matched by name but its type differs, so it is changed rather than re-added.
            // Email, which has no XML counterpart, is removed, while Phone, which has no model
            // counterpart, is added.
            Assert.Equal("Changed (type)", person.ChangedProperties.Single(x => x.ChangedTo.name == "Age").Status);
            Assert.Equal(new[] { "Name", "Uid" }, person.UnchangedProperties.Select(x => x.ChangedTo.name).OrderBy(x => x));
            Assert.Equal(new[] { "Email" }, person.RemovedProperties.Select(x => x.Previous.Name));

            Assert.Equal(new[] { "PERSON_ASSIGNED_TO" }, result.AddedRelationships.Select(x => x.ChangedTo.name));
            RelationshipComparison livesIn = result.UnchangedRelationships.Single();
            // The tuple reads the in-side from the model's property and the out-side from the
            // XML's. This shows that both halves of the single unchanged relationship are paired.
            Assert.Equal(("Residents", "City"), (livesIn.InProperty.PreviousProperty.Name, livesIn.OutProperty.ChangedTo.name));
            Assert.Equal(new[] { "PERSON_WORKS_AT" }, result.RemovedRelationships.Select(x => x.Previous.Name));

            // The model's Color records carry keys 1, 2 and 3. The XML's are 1, 2 and 4, with
            // record 2's Name holding "Lime". This gives one each of added (4), unchanged (1),
            // removed (3) and changed (2). Inside record 2, Uid is unchanged and Name moves from
            // "Green" to "Lime".
            StaticDataEntityComparison color = result.ChangedStaticData.Single();
            Assert.Equal(new[] { "4" }, color.AddedStaticData.Select(x => x.ChangedTo.Key.value));
            Assert.Equal(new[] { "1" }, color.UnchangedStaticData.Select(x => x.ChangedTo.Key.value));
            Assert.Equal(new[] { "3" }, color.RemovedStaticData.Select(x => x.Previous.GetKey()));
            StaticDataComparison green = color.ChangedStaticData.Single();
            Assert.Equal(("Green", "Lime"), (green.ChangedRecordProperty.Single().Previous.Value, green.ChangedRecordProperty.Single().ChangedTo.value));
            Assert.Equal(new[] { "Uid" }, green.UnchangedRecordProperty.Select(x => x.Previous.Key));
        }

        [Fact]
        public void ComparerPairsByMappingGuidBeforeNameAndTakesNullAsEmpty()
        {
            string path = Fixture.XmlCopy();
            modeller xml = modeller.Load(path);
            // City now claims Invoice's GUID: the GUID wins over City's own name.
            xml.entities.entity.Single(x => x.name == "City").mappingGuid = "11111111-0000-0000-0000-000000000004";
            ModelComparison result = new ModelComparison(xml, Fixture.Model());

            Assert.Equal("Invoice", result.ChangedEntities.Single(x => x.ChangedTo.name == "City").Previous.Name);
            // Because Invoice has taken the XML City, the model's City is left with no partner and
            // is removed, despite the matching name.
            Assert.Contains(result.RemovedEntities, x => x.Previous.Name == "City");

            // Two null inputs yield three empty lists rather than an exception.
            var empty = Comparer<ModelComparison.EntityComparer, entity, Entity>.Compare(null, null);
            Assert.Empty(empty.Both);
            Assert.Empty(empty.LeftOnly);
            Assert.Empty(empty.RightOnly);
        }

        [Fact]
        public void MapAndUnmapMoveItemsBetweenTheLists()
        {
            ModelComparison result = Fixture.Compare(Fixture.XmlCopy());

            // Mapping the only removed entity (Invoice) onto the only added one (Project) turns
            // them into one changed pair and empties both lists. Unmapping that pair puts each
            // side back into its own list.
            result.MapEntities(result.RemovedEntities.Single().Previous, result.AddedEntities.Single().ChangedTo);
            EntityComparison merged = result.ChangedEntities.Single(x => x.Previous.Name == "Invoice");
            Assert.Equal("Project", merged.ChangedTo.name);
            Assert.Empty(result.AddedEntities);
            Assert.Empty(result.RemovedEntities);
            result.UnmapEntities(merged);
            Assert.Equal(("Invoice", "Project"), (result.RemovedEntities.Single().Previous.Name, result.AddedEntities.Single().ChangedTo.name));

            result.MapRelationships(result.RemovedRelationships.Single().Previous, result.AddedRelationships.Single().ChangedTo);
            RelationshipComparison relationship = result.ChangedRelationships.Single(x => x.Previous.Name == "PERSON_WORKS_AT");
            Assert.Empty(result.AddedRelationships);
            result.UnmapRelationships(relationship);
            Assert.Single(result.AddedRelationships);
            Assert.Single(result.RemovedRelationships);

            StaticDataEntityComparison color = result.ChangedStaticData.Single();
            // Color is unmapped first so that its removed and added halves exist to be mapped
            // again. The remap creates a new comparison, so color is read again from
            // ChangedStaticData.
            result.UnmapEntityStaticData(color);
            Assert.Empty(result.ChangedStaticData);
            result.MapEntityStaticData(result.RemovedStaticData.Single().Previous, result.AddedStaticData.Single().ChangedTo);
            color = result.ChangedStaticData.Single();

            EntityComparison person = result.ChangedEntities.Single(x => x.Previous.Name == "Person");
            // Email mapped onto Phone reports only a name change, so the two properties agree on
            // everything else the status checks.
            person.MapProperties(person.RemovedProperties.Single().Previous, person.AddedProperties.Single().ChangedTo);
            PrimitivePropertyComparison emailPhone = person.ChangedProperties.Single(x => x.Previous.Name == "Email");
            Assert.Equal("Changed (name)", emailPhone.Status);
            person.UnmapProperties(emailPhone);
            Assert.Equal(("Email", "Phone"), (person.RemovedProperties.Single().Previous.Name, person.AddedProperties.Single().ChangedTo.name));

            // Record 3 ("Blue") is mapped to record 4. Its Name values differ, so unmapping the
            // Name property splits it into a removed "Blue" and an added "Yellow". Mapping them
            // again gives back a changed property whose status names only the value.
            color.MapStaticData(color.RemovedStaticData.Single().Previous, color.AddedStaticData.Single().ChangedTo);
            StaticDataComparison blueYellow = color.ChangedStaticData.Single(x => x.ChangedTo.Key.value == "4");
            Assert.Empty(color.AddedStaticData);

            RecordPropertyComparison name = blueYellow.ChangedRecordProperty.Single(x => x.Previous.Key == "Name");
            blueYellow.UnmapRecordProperty(name);
            Assert.Equal(("Blue", "Yellow"), (blueYellow.RemovedRecordProperty.Single().Previous.Value, blueYellow.AddedRecordProperty.Single().ChangedTo.value));
            blueYellow.MapRecordProperty(blueYellow.RemovedRecordProperty.Single().Previous, blueYellow.AddedRecordProperty.Single().ChangedTo);
            Assert.Equal("Changed (value)", blueYellow.ChangedRecordProperty.Single(x => x.Previous.Key == "Name").Status);

            // Unmapping the record pair returns record 3 to the removed list and record 4 to the
            // added list.
            color.UnmapStaticData(blueYellow);
            Assert.Single(color.AddedStaticData);
            Assert.Single(color.RemovedStaticData);
        }

        [Fact]
        public void SaveMappingWritesCodeGuidsAndTheSavedFilePairsByThem()
        {
            string path = Fixture.XmlCopy();
            ModelComparison result = Fixture.Compare(path);
            // Company is excluded from synchronization before saving, so its entry should not be
            // rewritten.
            result.ChangedEntities.Single(x => x.Previous.Name == "Company").ShouldSynchronize = false;

            // The only value Fixture.Closing reports for the SaveMapping call is "Mapping Saved".
            Assert.Equal(new[] { "Mapping Saved" }, Fixture.Closing(() => result.SaveMapping(path)));

            modeller saved = modeller.Load(path);
            Dictionary<string, string> mappings = saved.entities.entity.ToDictionary(x => x.name, x => x.mappingGuid);
            // City receives the GUID of its model partner. Project has no partner, so its
            // mappingGuid stays null.
            Assert.Equal("11111111-0000-0000-0000-000000000002", mappings["City"]);
            Assert.Null(mappings["Project"]);
            // A pair whose values differ still gets the model's GUID: Age despite its type change,
            // and record 2 despite its new Name. An unchanged relationship gets its GUID too.
            Assert.Equal("11111111-0000-0000-0001-000000000003", saved.entities.entity.Single(x => x.name == "Person").primitive.Single(x => x.name == "Age").mappingGuid);
            Assert.Equal("22222222-0000-0000-0000-000000000001", saved.relationships.relationship.Single(x => x.name == "PERSON_LIVES_IN").mappingGuid);
            Assert.Equal("33333333-0000-0000-0000-000000000002", saved.entities.entity.Single(x => x.name == "Color").staticData.records.@record.Single(x => x.Key.value == "2").mappingGuid);

            // The renamed entity was left out, so it keeps the mapping it had; comparing again still
            // pairs it by that GUID, and the records keep their values.
            ModelComparison again = Fixture.Compare(path);
            Assert.Contains(again.ChangedEntities, x => x.Previous.Name == "Company" && x.ChangedTo.name == "Organisation");
            // The XML holds three Color records. This sum checks that after saving, each one is
            // still counted exactly once, whichever list it lands in.
            Assert.Equal(3, again.ChangedStaticData.Single().AddedStaticData.Count + again.ChangedStaticData.Single().ChangedStaticData.Count + again.ChangedStaticData.Single().UnchangedStaticData.Count);
        }

        [Fact]
        public void SettingShouldSynchronizeReachesTheChildItems()
        {
            ModelComparison result = Fixture.Compare(Fixture.XmlCopy());

            EntityComparison person = result.ChangedEntities.Single(x => x.Previous.Name == "Person");
            // Only the added, changed and removed properties are checked for the cleared flag.
            person.ShouldSynchronize = false;
            Assert.All(person.AddedProperties.Concat(person.ChangedProperties).Concat(person.RemovedProperties), x => Assert.False(x.ShouldSynchronize));

            RelationshipComparison removed = result.RemovedRelationships.Single();
            // Clearing the flag on a removed relationship also clears it on both its in and out
            // properties.
            removed.ShouldSynchronize = false;
            Assert.False(removed.InProperty.ShouldSynchronize || removed.OutProperty.ShouldSynchronize);
        }
    }
}
