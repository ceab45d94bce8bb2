/*
 * Supplies Grasshopper's metadata for the plugin assembly: a fixed name and identifier, no icon,
 * and a version that is read at runtime.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace GlassHopper
{
    public class GlassHopperInfo : GH_AssemblyInfo
    {
        public override string Name => "GlassHopper";
        public override Bitmap Icon => null;
        public override string Description => "";
        public override Guid Id => new Guid("c31b663f-1173-4da9-a1f9-90ffb1482c74");
        public override string AuthorName => "Example Vendor Ltd";
        public override string AuthorContact => "developers@vendor.example";

        public override string AssemblyVersion
        {
            get
            {
                // The version is read from the assembly that holds this type, so it follows
                // whatever version the build stamps.
                return this.GetType().Assembly.GetName().Version.ToString();
            }
        }
    }
}
