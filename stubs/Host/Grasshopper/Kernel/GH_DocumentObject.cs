// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: document objects, enums, plug-in info.
using System.Drawing;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Document-object base, plug-in info and upgrade helpers, cut down to what the program calls.
    /// GH_Exposure stops at quarternary, without Grasshopper's quinary, senary and septenary
    /// levels, and the base adds its own expiry flag and document link for the solver.
    /// </summary>
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
    public enum GH_LoadingInstruction { Proceed, Abort }

    [Flags]
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, obscure = 65536 }

    public interface IGH_DocumentObject
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    /// <summary>Base of components and parameters; holds the runtime messages and the expiry flag used by GH_Document.</summary>
    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new();
        internal GH_Document Document;
        internal volatile bool Expired = true;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set => m_attributes = value;
        }

        public virtual void CreateAttributes() { }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual GH_Document OnPingDocument() => Document;
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        /// <summary>Marks this object and everything downstream as expired; with recompute, asks the document for a new solution.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            if (!Expired)
            {
                Expired = true;
                foreach (var o in Downstream()) o.ExpireSolution(false);
            }
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        /// <summary>
        /// Grasshopper declares the runtime-message methods on GH_ActiveObject, not on
        /// GH_DocumentObject.
        /// </summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (_messages) _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (_messages) return _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }

        public void ClearRuntimeMessages()
        {
            lock (_messages) _messages.Clear();
        }

        // Wiring and solving, used by GH_Document.
        internal abstract IEnumerable<IGH_Param> InputParams { get; }
        internal abstract IEnumerable<IGH_Param> OutputParams { get; }
        internal abstract void Solve();

        internal static GH_DocumentObject TopLevel(IGH_Param p) => (GH_DocumentObject)((IGH_ParamData)p).Owner ?? (GH_DocumentObject)p;
        internal IEnumerable<GH_DocumentObject> Upstream() => InputParams.SelectMany(p => p.Sources).Select(TopLevel).Distinct();
        internal IEnumerable<GH_DocumentObject> Downstream() => OutputParams.SelectMany(p => p.Recipients).Select(TopLevel).Distinct().ToList();
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => "";
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_UpgradeObject
    {
        DateTime Version { get; }
        Guid UpgradeFrom { get; }
        Guid UpgradeTo { get; }
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }

    public static class GH_UpgradeUtil
    {
        /// <summary>Moves the sources and persistent data of the old inputs to the new inputs with the same index.</summary>
        public static bool MigrateInputParameters(GH_Component oldComponent, GH_Component newComponent)
        {
            var n = Math.Min(oldComponent.Params.Input.Count, newComponent.Params.Input.Count);
            var idx = Enumerable.Range(0, n).ToArray();
            return MigrateInputParameters(oldComponent, newComponent, idx, idx);
        }

        public static bool MigrateInputParameters(GH_Component oldComponent, GH_Component newComponent, int[] oldIndices, int[] newIndices)
        {
            if (!Valid(oldComponent.Params.Input, newComponent.Params.Input, oldIndices, newIndices)) return false;
            for (int i = 0; i < oldIndices.Length; i++)
            {
                IGH_Param from = oldComponent.Params.Input[oldIndices[i]], to = newComponent.Params.Input[newIndices[i]];
                to.SetPersistentData(from.PersistentData.ToArray());
                foreach (var s in from.Sources.ToList()) to.AddSource(s);
                from.RemoveAllSources();
            }
            return true;
        }

        /// <summary>Rewires the recipients of the old outputs to the new outputs, keeping their place among the recipient's sources.</summary>
        public static bool MigrateOutputParameters(GH_Component oldComponent, GH_Component newComponent, int[] oldIndices, int[] newIndices)
        {
            if (!Valid(oldComponent.Params.Output, newComponent.Params.Output, oldIndices, newIndices)) return false;
            for (int i = 0; i < oldIndices.Length; i++)
            {
                IGH_Param from = oldComponent.Params.Output[oldIndices[i]], to = newComponent.Params.Output[newIndices[i]];
                foreach (var r in from.Recipients.ToList()) r.ReplaceSource(from, to);
            }
            return true;
        }

        /// <summary>Puts the new component in the old one's place in its document (same pivot and position in the object list).</summary>
        public static bool SwapComponents(GH_Component oldComponent, GH_Component newComponent)
        {
            var doc = oldComponent.OnPingDocument();
            if (doc == null) return false;
            newComponent.Attributes.Pivot = oldComponent.Attributes.Pivot;
            return doc.Replace(oldComponent, newComponent);
        }

        private static bool Valid(List<IGH_Param> from, List<IGH_Param> to, int[] a, int[] b) =>
            a.Length == b.Length && a.All(i => i >= 0 && i < from.Count) && b.All(i => i >= 0 && i < to.Count);
    }
}
