// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: the document, its solutions and the document server.
using System.Collections.ObjectModel;
using System.Threading;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Holds objects and solves the expired ones in wire order. One solution runs at a time, on the thread that asked for it;
    /// an expiry that arrives during a solution (from any thread) makes the solving thread run one more solution afterwards.
    /// </summary>
    public class GH_Document
    {
        private const int MaxExtraSolutions = 10;
        private readonly List<IGH_DocumentObject> _objects = new();
        private readonly object _sync = new();
        private bool _solving, _pending;
        private int _scheduled;
        private DateTime _lastSolutionEnd = DateTime.MinValue;

        public string FilePath { get; set; }
        /// <summary>A disabled document keeps expiries but runs no solution.</summary>
        public bool Enabled { get; set; } = true;
        public event EventHandler SolutionEnd;

        public ReadOnlyCollection<IGH_DocumentObject> Objects
        {
            get { lock (_sync) return _objects.ToList().AsReadOnly(); }
        }

        /// <summary>Adds the object (it stays expired until solved) and calls its AddedToDocument; update also runs a solution.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            lock (_sync)
            {
                if (_objects.Contains(obj)) return false;
                _objects.Add(obj);
            }
            ((GH_DocumentObject)obj).Document = this;
            obj.AddedToDocument(this);
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>Removes the object and its wires, expires what was downstream and calls RemovedFromDocument.</summary>
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            lock (_sync)
                if (!_objects.Remove(obj)) return false;
            Detach((GH_DocumentObject)obj);
            if (update) NewSolution(false);
            return true;
        }

        internal bool Replace(GH_DocumentObject oldObj, GH_DocumentObject newObj)
        {
            lock (_sync)
            {
                int i = _objects.IndexOf(oldObj);
                if (i < 0 || _objects.Contains(newObj)) return false;
                _objects[i] = newObj;
            }
            Detach(oldObj);
            newObj.Document = this;
            newObj.AddedToDocument(this);
            return true;
        }

        private void Detach(GH_DocumentObject obj)
        {
            foreach (var p in obj.InputParams) p.RemoveAllSources();
            foreach (var p in obj.OutputParams.ToList())
                foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
            obj.RemovedFromDocument(this);
            obj.Document = null;
        }

        /// <summary>Solves the expired objects (all of them with expireAllObjects), upstream before downstream.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            lock (_sync)
            {
                if (expireAllObjects) foreach (GH_DocumentObject o in _objects) o.Expired = true;
                if (!Enabled) return;
                if (_solving) { _pending = true; return; }
                _solving = true;
            }
            for (int round = 0; ; round++)
            {
                try { SolveExpired(); }
                catch (Exception) { }
                lock (_sync)
                {
                    if (_pending && round < MaxExtraSolutions) { _pending = false; continue; }
                    _pending = _solving = false;
                    _lastSolutionEnd = DateTime.UtcNow;
                    Monitor.PulseAll(_sync);
                }
                break;
            }
            SolutionEnd?.Invoke(this, EventArgs.Empty);
        }

        public delegate void GH_ScheduleDelegate(GH_Document doc);

        /// <summary>After the delay (ms), outside any solution: runs the callback, then a solution.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            lock (_sync) _scheduled++;
            Task.Delay(delay).ContinueWith(_ =>
            {
                callback?.Invoke(this);
                NewSolution(false);
                lock (_sync) { _scheduled--; Monitor.PulseAll(_sync); }
            });
        }

        private void SolveExpired()
        {
            foreach (var obj in SolutionOrder())
            {
                if (!obj.Expired) continue;
                obj.Expired = false;
                try { obj.Solve(); }
                catch (Exception e) { obj.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
                foreach (var d in obj.Downstream()) d.Expired = true;
            }
        }

        private List<GH_DocumentObject> SolutionOrder()
        {
            List<GH_DocumentObject> objects;
            lock (_sync) objects = _objects.Cast<GH_DocumentObject>().ToList();
            var order = new List<GH_DocumentObject>();
            var seen = new HashSet<GH_DocumentObject>();
            void Visit(GH_DocumentObject o)
            {
                if (!seen.Add(o)) return;
                foreach (var u in o.Upstream()) if (objects.Contains(u)) Visit(u);
                order.Add(o);
            }
            objects.ForEach(Visit);
            return order;
        }

        /// <summary>
        /// Waits until no solution is running, pending or scheduled and none has ended for quietMilliseconds
        /// (use a quiet time to outlast components that re-expire themselves from async work). False on timeout.
        /// Do not call it from inside a solution.
        /// </summary>
        public bool WaitIdle(int timeoutMilliseconds = 30000, int quietMilliseconds = 0)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (_sync)
                while (true)
                {
                    var now = DateTime.UtcNow;
                    var quietUntil = _lastSolutionEnd == DateTime.MinValue ? now : _lastSolutionEnd.AddMilliseconds(quietMilliseconds);
                    if (!_solving && !_pending && _scheduled == 0 && now >= quietUntil) return true;
                    if (now >= deadline) return false;
                    var until = _solving || _pending || _scheduled > 0 || quietUntil > deadline ? deadline : quietUntil;
                    Monitor.Wait(_sync, until - now);
                }
        }
    }

    public class GH_DocumentServer
    {
        public delegate void DocumentAddedEventHandler(GH_DocumentServer sender, GH_Document doc);

        public event DocumentAddedEventHandler DocumentAdded;

        /// <summary>Makes the document the active canvas' document and raises DocumentAdded.</summary>
        public void AddDocument(GH_Document document)
        {
            // Setting the active canvas' document here is this stub's own step; in Grasshopper,
            // AddDocument only registers the document, and the canvas is assigned separately.
            var canvas = Instances.ActiveCanvas;
            if (canvas != null) canvas.Document = document;
            DocumentAdded?.Invoke(this, document);
        }
    }
}
