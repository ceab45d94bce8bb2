// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: namespaces that GlassHopper only imports.
namespace Grasshopper.Kernel.Data { internal static class Placeholder { } }
namespace Grasshopper.Kernel.Geometry { internal static class Placeholder { } }
namespace Grasshopper.Kernel.Special { internal static class Placeholder { } }
