/*
 * Pairs the entities, relationships and static-data entities of an XML modeller document with
 * those of a DatastoreModel, sorts each pair into added, changed, unchanged or removed lists, lets
 * a caller correct pairings by hand, and writes the resulting mapping guids back into the XML. The
 * constructor runs three Comparer passes whose left side is the XML model and right side the code
 * model, so left-only items become Added and right-only items Removed. The Map and Unmap methods
 * move items between these lists, drop the cached label renames when entity or static-data
 * pairings change, and then rebalance changed against unchanged. TranslateOldToNewLabel reads
 * ChangedEntities to turn old labels into new ones. SaveMapping walks the lists, copying code-side
 * guids onto XML items or removing their mapping, then saves the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XmlModel = Blueprint41.Modeller.Schemas;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// Holds the comparison result; the twelve lists are built in the constructor, and the Map and
    /// Unmap methods below edit them in place.
    /// </summary>
    public class ModelComparison
    {
        /// <summary>
        /// Tells the shared Comparer base how to read a name and a mapping guid from an XML entity
        /// (left) and from a code entity (right).
        /// </summary>
        internal class EntityComparer : Comparer<EntityComparer, XmlModel.entity, Entity>
        {
            protected override IComparable GetLeftKey(XmlModel.entity item)
            {
                return item.name;
            }

            protected override IComparable GetRightKey(Entity item)
            {
                return item.Name;
            }

            protected override IComparable GetLeftGuid(XmlModel.entity item)
            {
                // A null mappingGuid gives a null key, while a string that is not in a Guid format
                // makes the Guid constructor throw FormatException.
                return item.mappingGuid != null ? (Guid?)new Guid(item.mappingGuid) : null;
            }

            protected override IComparable GetRightGuid(Entity item)
            {
                return item.Guid;
            }
        }

        /// <summary>
        /// Same name and mapping-guid extraction as EntityComparer, applied to relationships.
        /// </summary>
        internal class RelationshipComparer : Comparer<RelationshipComparer, XmlModel.relationship, Relationship>
        {
            protected override IComparable GetLeftKey(XmlModel.relationship item)
            {
                return item.name;
            }

            protected override IComparable GetRightKey(Relationship item)
            {
                return item.Name;
            }

            protected override IComparable GetLeftGuid(XmlModel.relationship item)
            {
                return item.mappingGuid != null ? (Guid?)new Guid(item.mappingGuid) : null;
            }

            protected override IComparable GetRightGuid(Relationship item)
            {
                return item.Guid;
            }
        }

        /// <summary>
        /// Same key extraction as EntityComparer, but a separate type, passed as its own first type
        /// argument to Comparer and run only over the static-data subsets.
        /// </summary>
        internal class StaticDataEntityComparer : Comparer<StaticDataEntityComparer, XmlModel.entity, Entity>
        {
            protected override IComparable GetLeftKey(XmlModel.entity item)
            {
                return item.name;
            }

            protected override IComparable GetRightKey(Entity item)
            {
                return item.Name;
            }

            protected override IComparable GetLeftGuid(XmlModel.entity item)
            {
                return item.mappingGuid != null ? (Guid?)new Guid(item.mappingGuid) : null;
            }

            protected override IComparable GetRightGuid(Entity item)
            {
                return item.Guid;
            }
        }

        /// <summary>
        /// Builds all twelve lists at once; both models are kept so SaveMapping can later write
        /// guids into XmlModel.
        /// </summary>
        internal ModelComparison(XmlModel.modeller xmlModel, DatastoreModel codeModel)
        {
            this.XmlModel = xmlModel;
            this.CodeModel = codeModel;

            // The XML entities are the left side and the code entities the right, so LeftOnly
            // items exist only in the XML and RightOnly items only in the code model.
            EntityComparer entityCompare = Comparer<EntityComparer, XmlModel.entity, Entity>.Compare(xmlModel.entities.entity, codeModel.Entities);
            // Paired items are wrapped with the XML item first and the code item second, the same
            // (to, from) order the Map methods use.
            IEnumerable<EntityComparison> bothEntitySide = entityCompare.Both.Select(item => new EntityComparison(this, item.Left, item.Right));
            this.AddedEntities = entityCompare.LeftOnly.Select(item => new EntityComparison(this, item)).ToList();
            // A pair lands in Changed or Unchanged by its HasChanges at construction time;
            // RedistributeChangedAndUnchangedItems re-sorts them after later mapping edits.
            this.ChangedEntities = bothEntitySide.Where(item => item.HasChanges).ToList();
            this.UnchangedEntities = bothEntitySide.Where(item => !item.HasChanges).ToList();
            this.RemovedEntities = entityCompare.RightOnly.Select(item => new EntityComparison(this, item)).ToList();


            // Relationships are split the same way as entities, with the XML relationships on the
            // left.
            RelationshipComparer relationshipCompare = Comparer<RelationshipComparer, XmlModel.relationship, Relationship>.Compare(xmlModel.relationships.relationship, codeModel.Relations);
            IEnumerable<RelationshipComparison> relationshipPair = relationshipCompare.Both.Select(item => new RelationshipComparison(this, item.Left, item.Right));
            this.AddedRelationships = relationshipCompare.LeftOnly.Select(item => new RelationshipComparison(this, item)).ToList();
            this.ChangedRelationships = relationshipPair.Where(item => item.HasChanges).ToList();
            this.UnchangedRelationships = relationshipPair.Where(item => !item.HasChanges).ToList();
            this.RemovedRelationships = relationshipCompare.RightOnly.Select(item => new RelationshipComparison(this, item)).ToList();

            // Only consider entity static data if both the datastore model and static data model contain static data.
            StaticDataEntityComparer staticDataCompare = Comparer<StaticDataEntityComparer, XmlModel.entity, Entity>.Compare(xmlModel.entities.entity.Where(x => x.isStaticData), codeModel.Entities.Where(x => x.ContainsStaticData));
            List<StaticDataEntityComparison> bothStaticDataSide = staticDataCompare.Both.Select(item => new StaticDataEntityComparison(this, item.Left, item.Right)).ToList();
            // Because the code side was filtered by ContainsStaticData, an XML static-data entity
            // whose code counterpart holds no static data cannot pair and ends up here.
            this.AddedStaticData = staticDataCompare.LeftOnly.Select(item => new StaticDataEntityComparison(this, item)).ToList();
            this.ChangedStaticData = bothStaticDataSide.Where(item => item.HasChanges).ToList();
            this.UnchangedStaticData = bothStaticDataSide.Where(item => !item.HasChanges).ToList();
            this.RemovedStaticData = staticDataCompare.RightOnly.Select(item => new StaticDataEntityComparison(this, item)).ToList();
        }

        /// <summary>
        /// Merges an XML entity from AddedEntities with a code entity from RemovedEntities into one
        /// pair chosen by the caller.
        /// </summary>
        public void MapEntities(Entity from, XmlModel.entity to)
        {
            // Lookups use ==, so to and from must be the items held in these lists; if either is
            // absent, nothing is merged and only the redistribution below runs.
            EntityComparison add = AddedEntities.FirstOrDefault(item => item.ChangedTo == to);
            EntityComparison remove = RemovedEntities.FirstOrDefault(item => item.Previous == from);

            //If both exists, we want to merge
            if (add != null && remove != null)
            {
                renamedLabels = null;  //Changing mapping can affect this.

                ((List<EntityComparison>)AddedEntities).Remove(add);
                ((List<EntityComparison>)RemovedEntities).Remove(remove);
                // Argument order is XML entity, then code entity, as in the constructor.
                EntityComparison merged = new EntityComparison(this, to, from);
                if (merged.HasChanges)
                    ((List<EntityComparison>)ChangedEntities).Add(merged);
                else
                    ((List<EntityComparison>)UnchangedEntities).Add(merged);
            }

            // Runs even when nothing merged, so the changed/unchanged split always follows the
            // current HasChanges values.
            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Reverses MapEntities by splitting a pair back into a Removed item for its code entity
        /// and an Added item for its XML entity.
        /// </summary>
        public void UnmapEntities(EntityComparison pair)
        {
            if ((pair.HasChanges && ChangedEntities.Contains(pair)) || (!pair.HasChanges && UnchangedEntities.Contains(pair)))   //need to still check whether or not still exists, in case of the grid is recalculated before the event is invoked
            {
                renamedLabels = null;  //Changing mapping can affect this.

                // The pair is removed from the list that its HasChanges points to, the same test
                // the guard above used to find it.
                if (pair.HasChanges)
                    ((List<EntityComparison>)ChangedEntities).Remove(pair);
                else
                    ((List<EntityComparison>)UnchangedEntities).Remove(pair);

                ((List<EntityComparison>)RemovedEntities).Add(new EntityComparison(this, pair.Previous));
                ((List<EntityComparison>)AddedEntities).Add(new EntityComparison(this, pair.ChangedTo));
            }

            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Same merge as MapEntities for relationships; renamedLabels is left alone here because it
        /// is built from ChangedEntities only.
        /// </summary>
        public void MapRelationships(Relationship from, XmlModel.relationship to)
        {
            RelationshipComparison add = AddedRelationships.FirstOrDefault(item => item.ChangedTo == to);
            RelationshipComparison remove = RemovedRelationships.FirstOrDefault(item => item.Previous == from);

            //If both exists, we want to merge
            if (add != null && remove != null)
            {
                ((List<RelationshipComparison>)AddedRelationships).Remove(add);
                ((List<RelationshipComparison>)RemovedRelationships).Remove(remove);
                // XML relationship first, code relationship second, as in the constructor.
                RelationshipComparison merged = new RelationshipComparison(this, to, from);
                if (merged.HasChanges)
                    ((List<RelationshipComparison>)ChangedRelationships).Add(merged);
                else
                    ((List<RelationshipComparison>)UnchangedRelationships).Add(merged);
            }

            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Same split as UnmapEntities for relationships, again without resetting renamedLabels.
        /// </summary>
        public void UnmapRelationships(RelationshipComparison pair)
        {
            if ((pair.HasChanges && ChangedRelationships.Contains(pair)) || (!pair.HasChanges && UnchangedRelationships.Contains(pair)))   //need to still check whether or not still exists, in case of the grid is recalculated before the event is invoked
            {
                if (pair.HasChanges)
                    ((List<RelationshipComparison>)ChangedRelationships).Remove(pair);
                else
                    ((List<RelationshipComparison>)UnchangedRelationships).Remove(pair);

                ((List<RelationshipComparison>)RemovedRelationships).Add(new RelationshipComparison(this, pair.Previous));
                ((List<RelationshipComparison>)AddedRelationships).Add(new RelationshipComparison(this, pair.ChangedTo));
            }

            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Same merge as MapEntities for static-data entity pairs, including the reset of
        /// renamedLabels.
        /// </summary>
        public void MapEntityStaticData(Entity from, XmlModel.entity to)
        {
            StaticDataEntityComparison add = AddedStaticData.FirstOrDefault(item => item.ChangedTo == to);
            StaticDataEntityComparison remove = RemovedStaticData.FirstOrDefault(item => item.Previous == from);

            //If both exists, we want to merge
            if (add != null && remove != null)
            {
                renamedLabels = null;  //Changing mapping can affect this.

                ((List<StaticDataEntityComparison>)AddedStaticData).Remove(add);
                ((List<StaticDataEntityComparison>)RemovedStaticData).Remove(remove);
                StaticDataEntityComparison merged = new StaticDataEntityComparison(this, to, from);
                if (merged.HasChanges)
                    ((List<StaticDataEntityComparison>)ChangedStaticData).Add(merged);
                else
                    ((List<StaticDataEntityComparison>)UnchangedStaticData).Add(merged);
            }

            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Same split as UnmapEntities for static-data pairs, also resetting renamedLabels.
        /// </summary>
        public void UnmapEntityStaticData(StaticDataEntityComparison pair)
        {
            if ((pair.HasChanges && ChangedStaticData.Contains(pair)) || (!pair.HasChanges && UnchangedStaticData.Contains(pair)))   //need to still check whether or not still exists, in case of the grid is recalculated before the event is invoked
            {
                renamedLabels = null;  //Changing mapping can affect this.

                if (pair.HasChanges)
                    ((List<StaticDataEntityComparison>)ChangedStaticData).Remove(pair);
                else
                    ((List<StaticDataEntityComparison>)UnchangedStaticData).Remove(pair);

                ((List<StaticDataEntityComparison>)RemovedStaticData).Add(new StaticDataEntityComparison(this, pair.Previous));
                ((List<StaticDataEntityComparison>)AddedStaticData).Add(new StaticDataEntityComparison(this, pair.ChangedTo));
            }

            // The redistribution touches only entity and relationship lists; the static-data lists
            // keep the placement set above.
            RedistributeChangedAndUnchangedItems();
        }

        /// <summary>
        /// Re-reads HasChanges on every entity and relationship pair and moves each pair whose
        /// status no longer matches its list; the casts need these lists to be List instances, as
        /// the constructor creates them.
        /// </summary>
        private void RedistributeChangedAndUnchangedItems()
        {
            // Walks backwards so RemoveAt never shifts an index still to be visited: with [A, B,
            // C] where B is now unchanged, i=2 keeps C, i=1 moves B leaving [A, C], and i=0 checks
            // A; a forward walk would skip C.
            for (int i = ChangedEntities.Count - 1; i >= 0; i--)
            {
                if (!ChangedEntities[i].HasChanges)
                {
                    ((List<EntityComparison>)UnchangedEntities).Add(ChangedEntities[i]);
                    ((List<EntityComparison>)ChangedEntities).RemoveAt(i);
                }
            }

            // Items moved in by the first loop have HasChanges false, so this loop leaves them
            // where they are.
            for (int i = UnchangedEntities.Count - 1; i >= 0; i--)
            {
                if (UnchangedEntities[i].HasChanges)
                {
                    ((List<EntityComparison>)ChangedEntities).Add(UnchangedEntities[i]);
                    ((List<EntityComparison>)UnchangedEntities).RemoveAt(i);
                }
            }

            // Same two-way rebalance for relationships, again iterating backwards for RemoveAt.
            for (int i = ChangedRelationships.Count - 1; i >= 0; i--)
            {
                if (!ChangedRelationships[i].HasChanges)
                {
                    ((List<RelationshipComparison>)UnchangedRelationships).Add(ChangedRelationships[i]);
                    ((List<RelationshipComparison>)ChangedRelationships).RemoveAt(i);
                }
            }

            for (int i = UnchangedRelationships.Count - 1; i >= 0; i--)
            {
                if (UnchangedRelationships[i].HasChanges)
                {
                    ((List<RelationshipComparison>)ChangedRelationships).Add(UnchangedRelationships[i]);
                    ((List<RelationshipComparison>)UnchangedRelationships).RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Entities found only in the XML model; each comparison is looked up by its ChangedTo.
        /// </summary>
        public IReadOnlyList<EntityComparison> AddedEntities { get; internal set; }
        /// <summary>
        /// Paired entities whose HasChanges is true; Previous is the code entity and ChangedTo the
        /// XML entity.
        /// </summary>
        public IReadOnlyList<EntityComparison> ChangedEntities { get; internal set; }
        public IReadOnlyList<EntityComparison> UnchangedEntities { get; internal set; }
        /// <summary>
        /// Code-model entities without an XML partner, looked up by Previous.
        /// </summary>
        public IReadOnlyList<EntityComparison> RemovedEntities { get; internal set; }

        /// <summary>
        /// Same four-way split for relationships.
        /// </summary>
        public IReadOnlyList<RelationshipComparison> AddedRelationships { get; internal set; }
        public IReadOnlyList<RelationshipComparison> ChangedRelationships { get; internal set; }
        public IReadOnlyList<RelationshipComparison> UnchangedRelationships { get; internal set; }
        public IReadOnlyList<RelationshipComparison> RemovedRelationships { get; internal set; }

        /// <summary>
        /// Same four-way split for static-data entities, each holding its own record-level lists
        /// used by SaveMapping.
        /// </summary>
        public IReadOnlyList<StaticDataEntityComparison> AddedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataEntityComparison> ChangedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataEntityComparison> UnchangedStaticData { get; internal set; }
        public IReadOnlyList<StaticDataEntityComparison> RemovedStaticData { get; internal set; }

        /// <summary>
        /// Cache mapping an old code-side label name to its new XML label; it is built lazily from
        /// ChangedEntities and set to null by entity and static-data mapping changes, so the next
        /// lookup rebuilds it.
        /// </summary>
        Dictionary<string, string> renamedLabels;

        //We need to convert old label values to new label values
        //e.g.  User is renamed to NewUser in changed entities list, so a delete should delete from NewUser label instead of User
        internal string TranslateOldToNewLabel(string oldLabel)
        {
            // A null label passes straight through without building the cache.
            if (oldLabel == null)
                return oldLabel;

            // If ChangedEntities is not yet assigned, the label is returned unchanged and the
            // cache stays null, so it is built on a later call.
            if (renamedLabels == null && ChangedEntities != null)
                renamedLabels = ChangedEntities.Where(item => item.LabelChanged).ToDictionary(key => key.Previous.Label.Name, value => value.ChangedTo.label);

            // Labels without a rename come back unchanged, e.g. with no rename recorded for Order,
            // Order is returned.
            if (renamedLabels != null && renamedLabels.ContainsKey(oldLabel))
                return renamedLabels[oldLabel];
            else
                return oldLabel;
        }

        /// <summary>
        /// XML side of every pair; SaveMapping writes mapping guids into it and saves it.
        /// </summary>
        internal XmlModel.modeller XmlModel { get; private set; }
        /// <summary>
        /// Code side of every pair and the source of the guids that SaveMapping copies.
        /// </summary>
        internal DatastoreModel CodeModel { get; private set; }

        /// <summary>
        /// Hands this comparison and the target path to a Sync object; the sync work is done by
        /// Sync.PerformSync.
        /// </summary>
        public void SyncDatastoreToXml(string storagePath)
        {
            Sync sync = new Sync
            {
                ModelComparison = this,
                StoragePath = storagePath
            };
            sync.PerformSync();
        }

        /// <summary>
        /// Writes the current pairing into the XML model; only comparisons with ShouldSynchronize
        /// set are touched, and Removed lists are skipped because they have no XML item to write
        /// to.
        /// </summary>
        public void SaveMapping(string storagePath)
        {
            // An XML-only entity has no code guid to point to, so its mapping is removed, and its
            // property mappings are handled by SavePrimitiveMapping.
            foreach (EntityComparison item in AddedEntities.Where(x => x.ShouldSynchronize))
            {
                XmlModel.RemoveEntityMapping(item.ChangedTo);
                SavePrimitiveMapping(item);
            }

            // A paired entity takes the code entity's Guid as its mapping guid, whether or not it
            // changed.
            foreach (EntityComparison item in ChangedEntities.Where(x => x.ShouldSynchronize))
            {
                XmlModel.UpdateEntityMappingGuid(item.ChangedTo, item.Previous.Guid);
                SavePrimitiveMapping(item);
            }

            foreach (EntityComparison item in UnchangedEntities.Where(x => x.ShouldSynchronize))
            {
                XmlModel.UpdateEntityMappingGuid(item.ChangedTo, item.Previous.Guid);
                SavePrimitiveMapping(item);
            }

            // Relationships follow the same rule as entities but have no property pass.
            foreach (RelationshipComparison item in AddedRelationships.Where(x => x.ShouldSynchronize))
            {
                XmlModel.RemoveRelationshipMapping(item.ChangedTo);
            }

            foreach (RelationshipComparison item in ChangedRelationships.Where(x => x.ShouldSynchronize))
            {
                XmlModel.UpdateRelationshipMappingGuid(item.ChangedTo, item.Previous.Guid);
            }

            foreach (RelationshipComparison item in UnchangedRelationships.Where(x => x.ShouldSynchronize))
            {
                XmlModel.UpdateRelationshipMappingGuid(item.ChangedTo, item.Previous.Guid);
            }

            // Static data is handled per entity in XML entity name order; every record of an
            // XML-only static-data entity loses its mapping.
            foreach (StaticDataEntityComparison staticData in AddedStaticData.Where(x => x.ShouldSynchronize).OrderBy(item => item.ChangedTo.name))
                foreach (StaticDataComparison record in staticData.AddedStaticData)
                    XmlModel.RemoveRecordMapping(record.ChangedTo);

            // For a paired static-data entity, XML-only records lose their mapping and paired
            // records take the code record's Guid.
            foreach (StaticDataEntityComparison staticData in ChangedStaticData.Where(x => x.ShouldSynchronize).OrderBy(item => item.ChangedTo.name))
            {
                foreach (StaticDataComparison record in staticData.AddedStaticData)
                    XmlModel.RemoveRecordMapping(record.ChangedTo);

                foreach (StaticDataComparison record in staticData.ChangedStaticData)
                    XmlModel.UpdateRecordMappingGuid(record.ChangedTo, record.Previous.Guid);
                foreach (StaticDataComparison record in staticData.UnchangedStaticData)
                    XmlModel.UpdateRecordMappingGuid(record.ChangedTo, record.Previous.Guid);
            }

            // An unchanged static-data entity's records are read only from its UnchangedStaticData
            // list.
            foreach (StaticDataEntityComparison staticData in UnchangedStaticData.Where(x => x.ShouldSynchronize).OrderBy(item => item.ChangedTo.name))
                foreach (StaticDataComparison record in staticData.UnchangedStaticData)
                    XmlModel.UpdateRecordMappingGuid(record.ChangedTo, record.Previous.Guid);

            // Static data is cleared from the XML model only after all record guids have been
            // written and before the file is saved.
            XmlModel.ClearStaticData();
            XmlModel.Save(storagePath);
            // A blocking WinForms message box, so this method has to run where showing a dialog is
            // possible.
            System.Windows.Forms.MessageBox.Show("Mapping Saved", "Mapping Saved", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// Applies the entity rule to its primitive properties: XML-only properties lose their
        /// mapping and paired ones take the code property's Guid.
        /// </summary>
        private void SavePrimitiveMapping(EntityComparison item)
        {
            foreach (PrimitivePropertyComparison primitive in item.AddedProperties)
            {
                XmlModel.RemoveMapping(primitive.ChangedTo);
            }

            foreach (PrimitivePropertyComparison primitive in item.ChangedProperties)
            {
                XmlModel.UpdatePrimitiveMappingGuid(primitive.ChangedTo, primitive.Previous.Guid);
            }

            foreach (PrimitivePropertyComparison primitive in item.UnchangedProperties)
            {
                XmlModel.UpdatePrimitiveMappingGuid(primitive.ChangedTo, primitive.Previous.Guid);
            }
        }
    }
}
