// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: components, param managers, data access.
using System.Collections;
using System.Drawing;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new();
        public List<IGH_Param> Output { get; } = new();
        public void OnParametersChanged() { }
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        private Bitmap _iconOverride;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public GH_ComponentParamServer Params { get; } = new();
        public string Message { get; set; }
        /// <summary>Number of SolveInstance calls so far in the current solution of this component.</summary>
        public int RunCount { get; private set; }
        /// <summary>A locked component is not solved.</summary>
        public bool Locked { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);
        /// <summary>
        /// The icon is only stored here and never drawn, whereas Grasshopper shows the override in
        /// place of the component's own icon.
        /// </summary>
        public void SetIconOverride(Bitmap icon) => _iconOverride = icon;

        /// <summary>
        /// Only the nickname is written and read back here, whereas Grasshopper's GH_Component also
        /// stores its parameters and their data.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("NickName", NickName);
            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            string nick = NickName;
            if (reader.TryGetString("NickName", ref nick)) NickName = nick;
            return true;
        }

        internal override IEnumerable<IGH_Param> InputParams => Params.Input;
        internal override IEnumerable<IGH_Param> OutputParams => Params.Output;

        /// <summary>Collects the inputs and runs SolveInstance once per item of the longest item input (shorter ones repeat their last item).</summary>
        internal override void Solve()
        {
            ClearRuntimeMessages();
            foreach (var p in Params.Output) p.ClearData();
            RunCount = 0;
            if (Locked) return;
            foreach (var p in Params.Input) p.CollectData();
            var missing = Params.Input.FirstOrDefault(p => !p.Optional && p.VolatileDataCount == 0);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
                return;
            }
            // Inputs are matched by flat item index, not through Grasshopper's data trees and
            // branch-by-branch matching. With item inputs of 3 and 5 values, iterations is 5 and
            // the shorter input repeats its third value for indices 3 and 4. List-access inputs
            // never raise the count.
            int iterations = Math.Max(1, Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => p.VolatileDataCount).DefaultIfEmpty(1).Max());
            for (int i = 0; i < iterations; i++)
            {
                RunCount++;
                try { SolveInstance(new DataAccess(this, i)); }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
            }
        }

        public abstract class GH_ParamManager
        {
            protected readonly GH_Component Owner;
            private readonly List<IGH_Param> _list;

            protected GH_ParamManager(GH_Component owner, List<IGH_Param> list) { Owner = owner; _list = list; }

            public IGH_Param this[int index] => _list[index];
            public IGH_Param Param(int index) => _list[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name; parameter.NickName = nickname; parameter.Description = description; parameter.Access = access;
                ((IGH_ParamData)parameter).Owner = Owner;
                _list.Add(parameter);
                return _list.Count - 1;
            }

            protected int Add(IGH_Param p, string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
            {
                int i = AddParameter(p, name, nickname, description, access);
                if (defaults.Length > 0) p.SetPersistentData(defaults);
                return i;
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Brep(), name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Mesh(), name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            public GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(new Param_Number(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(new Param_Integer(), name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(new Param_String(), name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) => Add(new Param_Vector(), name, nickname, description, access, @default);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
        }

        private sealed class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component _c;
            private readonly int _iteration;

            public DataAccess(GH_Component component, int iteration) { _c = component; _iteration = iteration; }

            public bool GetData<T>(int index, ref T destination)
            {
                var p = _c.Params.Input[index];
                var data = p.VolatileData;
                if (data.Count == 0) return false;
                var item = data[p.Access == GH_ParamAccess.item ? Math.Min(_iteration, data.Count - 1) : 0];
                if (item == null) return false;
                if (!Cast(item, out T value)) return false;
                destination = value;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var data = _c.Params.Input[index].VolatileData;
                if (data.Count == 0) return false;
                foreach (var item in data)
                    if (item == null) list.Add(default);
                    else if (Cast(item, out T value)) list.Add(value);
                return true;
            }

            public bool SetData(int index, object data)
            {
                var p = _c.Params.Output[index];
                return ((IGH_ParamData)p).AddData(data, _iteration, p.Access == GH_ParamAccess.item);
            }

            public bool SetDataList(int index, IEnumerable data)
            {
                bool ok = true;
                if (data != null)
                    foreach (var item in data) ok &= ((IGH_ParamData)_c.Params.Output[index]).AddData(item, _iteration, false);
                return ok;
            }

            private bool Cast<T>(object item, out T value)
            {
                if (GH_Convert.TryCast(item, out value)) return true;
                _c.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {GH_Convert.TypeName(item)} to {typeof(T).Name}");
                return false;
            }
        }
    }
}
