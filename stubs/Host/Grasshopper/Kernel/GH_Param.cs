// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: parameters and their data.
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Parameter types for the solver. In Grasshopper, IGH_Param exposes VolatileData as a data
    /// tree and GH_Param&lt;T&gt; requires T to be a goo class; here data sits in flat lists of
    /// plain or goo values.
    /// </summary>
    public interface IGH_Param : IGH_DocumentObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        void ReplaceSource(IGH_Param oldSource, IGH_Param newSource);
        /// <summary>Data used when the parameter has no sources (in Grasshopper only persistent params have it).</summary>
        IList<object> PersistentData { get; }
        void SetPersistentData(params object[] values);
        /// <summary>Data of the last solution: a flat list (one branch).</summary>
        IList<object> VolatileData { get; }
        int VolatileDataCount { get; }
        void CollectData();
        void ClearData();
    }

    internal interface IGH_ParamData
    {
        GH_Component Owner { get; set; }
        bool AddData(object value, int iteration, bool replaceSameIteration);
    }

    /// <summary>A parameter holding data of type T (plain values or goo); incoming data is cast to T as Grasshopper does.</summary>
    public abstract class GH_Param<T> : GH_DocumentObject, IGH_Param, IGH_ParamData
    {
        private readonly List<object> _persistent = new();
        private readonly List<object> _volatile = new();
        private int _lastIteration = -1;

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public IList<IGH_Param> Recipients { get; } = new List<IGH_Param>();
        public IList<object> PersistentData => _persistent;
        public IList<object> VolatileData => _volatile;
        public int VolatileDataCount => _volatile.Count;
        GH_Component IGH_ParamData.Owner { get; set; }
        private GH_Component Owner => ((IGH_ParamData)this).Owner;

        public override GH_Document OnPingDocument() => Owner?.OnPingDocument() ?? base.OnPingDocument();

        public void AddSource(IGH_Param source)
        {
            if (Sources.Contains(source)) return;
            Sources.Add(source);
            source.Recipients.Add(this);
            ExpireOwner();
        }

        public void RemoveSource(IGH_Param source)
        {
            if (!Sources.Remove(source)) return;
            source.Recipients.Remove(this);
            ExpireOwner();
        }

        public void RemoveAllSources()
        {
            foreach (var s in Sources.ToList()) RemoveSource(s);
        }

        public void ReplaceSource(IGH_Param oldSource, IGH_Param newSource)
        {
            int i = Sources.IndexOf(oldSource);
            if (i < 0) return;
            oldSource.Recipients.Remove(this);
            if (Sources.Contains(newSource)) Sources.RemoveAt(i);
            else { Sources[i] = newSource; newSource.Recipients.Add(this); }
            ExpireOwner();
        }

        public void SetPersistentData(params object[] values)
        {
            _persistent.Clear();
            if (values != null) _persistent.AddRange(values);
            ExpireOwner();
        }

        public void ClearData()
        {
            _volatile.Clear();
            _lastIteration = -1;
        }

        /// <summary>Fills the volatile data from the sources' volatile data, or from the persistent data when unwired.</summary>
        public void CollectData()
        {
            ClearData();
            var data = Sources.Count > 0 ? Sources.SelectMany(s => s.VolatileData).ToList() : _persistent.ToList();
            foreach (var v in data) AddData(v, -1, false);
        }

        public bool AddData(object value, int iteration, bool replaceSameIteration)
        {
            object item = null;
            if (value != null)
            {
                if (!GH_Convert.TryCast(value, out T cast))
                {
                    (Owner ?? (GH_DocumentObject)this).AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Data conversion failed from {GH_Convert.TypeName(value)} to {typeof(T).Name}");
                    return false;
                }
                item = cast;
            }
            if (replaceSameIteration && iteration >= 0 && iteration == _lastIteration && _volatile.Count > 0) _volatile[_volatile.Count - 1] = item;
            else _volatile.Add(item);
            _lastIteration = iteration;
            return true;
        }

        private void ExpireOwner()
        {
            var o = Owner ?? (GH_DocumentObject)this;
            if (!o.Expired) o.ExpireSolution(false);
        }

        internal override IEnumerable<IGH_Param> InputParams => new IGH_Param[] { this };
        internal override IEnumerable<IGH_Param> OutputParams => new IGH_Param[] { this };
        internal override void Solve() => CollectData();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param<object>
    {
        public Param_GenericObject() : base("Data", "D", "Generic data", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("69bcb293-a399-4b29-953a-d5fa12ccafe8");
    }

    /// <summary>
    /// Grasshopper's Param_Number derives from GH_PersistentParam&lt;GH_Number&gt; and holds
    /// GH_Number goo, but this one holds raw doubles, as the other primitive and geometry params
    /// here hold their plain types.
    /// </summary>
    public class Param_Number : GH_Param<double>
    {
        public Param_Number() : base("Number", "N", "Floating point numbers", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("b3c3dc00-d060-4c99-922f-9616b08584c2");
    }

    public class Param_Integer : GH_Param<int>
    {
        private readonly List<KeyValuePair<string, int>> _named = new();
        public Param_Integer() : base("Integer", "I", "Integer numbers", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("dd118617-a455-491f-8217-06ebbb89541e");

        public void AddNamedValue(string name, int value) { lock (_named) _named.Add(new KeyValuePair<string, int>(name, value)); }
        public void ClearNamedValues() { lock (_named) _named.Clear(); }
        public IList<KeyValuePair<string, int>> NamedValues { get { lock (_named) return _named.ToList(); } }
    }

    public class Param_String : GH_Param<string>
    {
        public Param_String() : base("Text", "T", "Text", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("3b23f78a-5877-4b94-a465-c7844e07f0d5");
    }

    public class Param_Boolean : GH_Param<bool>
    {
        public Param_Boolean() : base("Boolean", "B", "Booleans", "Params", "Primitive", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("44ad1180-f3fb-4467-8920-872ccc90ae4b");
    }

    public class Param_Point : GH_Param<Point3d>
    {
        public Param_Point() : base("Point", "Pt", "Points", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("e9dfbcfb-77c9-4a3f-aa4f-eaf6f696c76f");
    }

    public class Param_Vector : GH_Param<Vector3d>
    {
        public Param_Vector() : base("Vector", "V", "Vectors", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("a9b7e61d-8e81-42bf-b630-865ea4ee6952");
    }

    public class Param_Curve : GH_Param<Curve>
    {
        public Param_Curve() : base("Curve", "C", "Curves", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("82e936cb-5a68-4edc-8c3c-a0c1a15d98bd");
    }

    public class Param_Brep : GH_Param<Brep>
    {
        public Param_Brep() : base("Brep", "B", "Breps", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("b9577d61-7a9d-4071-b06b-d8c693020bb1");
    }

    public class Param_Mesh : GH_Param<Mesh>
    {
        public Param_Mesh() : base("Mesh", "M", "Meshes", "Params", "Geometry", GH_ParamAccess.item) { }
        public override Guid ComponentGuid => new("bcd690f3-7dce-4d9e-a47f-6eb2f1a07449");
    }
}
