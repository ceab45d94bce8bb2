/*
 * Wraps OrganizationFolderReference as Grasshopper data so it can pass through parameters. A goo
 * is valid only when its value is non-null. Duplication builds a new reference from the folder id
 * and name. Casts accept either the raw reference or another wrapper, and give back only the raw
 * reference.
 */
using System;
using GlassHopper.Definitions;
using Grasshopper.Kernel.Types;

namespace GlassHopper.Types
{
    public class GH_OrganizationFolderReference : GH_Goo<OrganizationFolderReference>
    {
        public GH_OrganizationFolderReference() { }

        public GH_OrganizationFolderReference(OrganizationFolderReference value)
            : base(value) { }

        public GH_OrganizationFolderReference(Guid folderId, string name)
            : base(new OrganizationFolderReference(folderId, name)) { }

        /// <summary>
        /// Copies the id and name into a new reference, so the duplicate does not share the
        /// original object. A null value duplicates to an empty, invalid goo.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            if (Value == null)
                return new GH_OrganizationFolderReference();

            return new GH_OrganizationFolderReference(
                new OrganizationFolderReference(Value.FolderId, Value.Name)
            );
        }

        public override bool IsValid => Value != null;
        public override string TypeName => "Organization Folder Reference";
        public override string TypeDescription => "Reference to an organization folder object.";

        public override string ToString()
            => Value?.ToString() ?? "Null Folder Reference";

        public override bool CastFrom(object source)
        {
            if (source is OrganizationFolderReference r)
            {
                Value = r;
                return true;
            }
            // Takes the other wrapper's value as it is, so both wrappers then hold the same
            // reference object.
            if (source is GH_OrganizationFolderReference goo)
            {
                Value = goo.Value;
                return true;
            }
            return false;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (Value == null)
                return false;

            if (typeof(Q).IsAssignableFrom(typeof(OrganizationFolderReference)))
            {
                object obj = Value;
                target = (Q)obj;
                return true;
            }

            return false;
        }
    }
}
