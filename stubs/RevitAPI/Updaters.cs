// Stand-in for the Revit API's dynamic model update (IUpdater, UpdaterRegistry): a commit runs
// Execute of each registered updater whose trigger matches the added, modified or deleted elements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's updater registry: updaters and triggers sit in static lists, and
    /// RunUpdaters passes each updater the ids its triggers match.
    /// </summary>
    public class AddInId
    {
        public AddInId(Guid id) { Guid = id; }
        public Guid Guid { get; private set; }
        public Guid GetGUID() { return Guid; }
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; private set; }
        public Guid Guid { get; private set; }
        public Guid GetGUID() { return Guid; }
        public override bool Equals(object obj) { UpdaterId o = obj as UpdaterId; return o != null && o.Guid == Guid; }
        public override int GetHashCode() { return Guid.GetHashCode(); }
    }

    public enum ChangePriority { GridsLevelsReferencePlanes, FloorsRoofsStructuralWalls, DoorsOpeningsWindows, MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPSystems, Annotations, Views, FabricationHangerHosts }

    public class ChangeType
    {
        internal ChangeType(string kind) { Kind = kind; }
        internal string Kind { get; private set; }
    }

    public partial class Element
    {
        public static ChangeType GetChangeTypeElementAddition() { return new ChangeType("Addition"); }
        public static ChangeType GetChangeTypeElementDeletion() { return new ChangeType("Deletion"); }
        public static ChangeType GetChangeTypeGeometry() { return new ChangeType("Geometry"); }
        public static ChangeType GetChangeTypeAny() { return new ChangeType("Any"); }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class UpdaterData
    {
        private readonly ICollection<ElementId> added, modified, deleted;

        internal UpdaterData(Document doc, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            document = doc;
            this.added = added;
            this.modified = modified;
            this.deleted = deleted;
        }

        private readonly Document document;
        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds() { return added; }
        public ICollection<ElementId> GetModifiedElementIds() { return modified; }
        public ICollection<ElementId> GetDeletedElementIds() { return deleted; }
    }

    public static class UpdaterRegistry
    {
        private static readonly List<IUpdater> updaters = new List<IUpdater>();
        private static readonly List<Tuple<UpdaterId, ElementFilter, ChangeType>> triggers = new List<Tuple<UpdaterId, ElementFilter, ChangeType>>();

        public static void RegisterUpdater(IUpdater updater) { RegisterUpdater(updater, false); }

        /// <summary>
        /// isOptional is ignored here; in Revit it lets a document open without a warning when the
        /// updater is missing.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            if (IsUpdaterRegistered(updater.GetUpdaterId()))
                throw new Exceptions.ArgumentException("The updater is already registered.");
            updaters.Add(updater);
        }

        public static bool IsUpdaterRegistered(UpdaterId id) { return updaters.Any(u => u.GetUpdaterId().Equals(id)); }

        public static void UnregisterUpdater(UpdaterId id)
        {
            updaters.RemoveAll(u => u.GetUpdaterId().Equals(id));
            triggers.RemoveAll(t => t.Item1.Equals(id));
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            triggers.Add(Tuple.Create(id, filter, change));
        }

        /// <summary>Revit's part at a commit. Deleted elements are matched as they were before.</summary>
        internal static void RunUpdaters(Document doc, Dictionary<ElementId, Element> before)
        {
            List<ElementId> added, changed, deleted;
            doc.Changes(before, out added, out changed, out deleted);
            // Updaters run in registration order here and GetChangePriority is never read, whereas
            // Revit orders updaters by it.
            foreach (IUpdater updater in updaters.ToList())
            {
                var mine = triggers.Where(t => t.Item1.Equals(updater.GetUpdaterId())).ToList();
                Func<string[], Func<ElementId, Element>, List<ElementId>, List<ElementId>> pick = (kinds, get, ids) =>
                    ids.Where(id => mine.Any(t => kinds.Contains(t.Item3.Kind) && get(id) != null && t.Item2.PassesFilter(get(id)))).ToList();
                var a = pick(new[] { "Addition" }, doc.GetElement, added);
                // Geometry and Any triggers both match every changed id here, whereas Revit fires
                // a Geometry trigger only when the element's geometry changes.
                var m = pick(new[] { "Geometry", "Any" }, doc.GetElement, changed);
                var d = pick(new[] { "Deletion" }, id => before[id], deleted);
                if (a.Count + m.Count + d.Count == 0) continue;
                try
                {
                    updater.Execute(new UpdaterData(doc, a, m, d));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Updater " + updater.GetUpdaterName() + " failed: " + ex);
                }
            }
        }
    }
}
