/*
 * Wraps an asset identifier, a Guid and a revision, as Grasshopper data. CastFrom turns text of
 * the form "name or guid / revision" into that ID. A name is resolved to a Guid through
 * CosmosInterface, and a missing revision is filled from the package lookup. CosmosIDProxy exposes
 * Id, Revision and Name for property editing. Each of its setters replaces the owner's whole
 * value; the Name setter goes through CastFrom.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace VRayForGrasshopper
{
    public class CosmosIDGoo: GH_Goo<CosmosInterface.ID>
    {
        /// <summary>
        /// A set of bit flags that TryParse combines to report which parts of the text it
        /// recognised.
        /// </summary>
        [Flags]
        private enum ParseResult { None = 0, Guid = 0x2, Revision = 0x4, Name = 0x8, Full = Guid | Revision | Name }

        public CosmosIDGoo()
        {
            m_value = new CosmosInterface.ID();
        }

        public CosmosIDGoo(CosmosInterface.ID @default)
        {
            m_value = @default;
        }

        public CosmosIDGoo(string str)
        {
            // Parsing failures are not raised here; the instance is left holding an empty ID.
            CastFrom(str);
        }

        public CosmosIDGoo(GH_String str)
        {
            CastFrom(str);
        }

        public override bool IsValid => m_value.IsValid;

        public override string TypeName => "Asset ID";

        public override string TypeDescription => "Cosmos Package Id and Revision representation";

        public GH_QuickCastType QC_Type => GH_QuickCastType.complex;

        public override IGH_GooProxy EmitProxy()
        {
            return new CosmosIDProxy(this);
        }

        public override bool Write(GH_IWriter writer)
        {
            // Read expects these same keys, "Id" and "Revision".
            writer.SetGuid("Id", Value.Id);
            writer.SetInt32("Revision", Value.Revision);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            Value = new CosmosInterface.ID(reader.GetGuid("Id"), reader.GetInt32("Revision"));
            return base.Read(reader);
        }

        public override bool CastFrom(object source)
        {
            // The value is reset first, so any source that is not text, or text that does not
            // parse, leaves an empty ID.
            m_value = new CosmosInterface.ID();

            if (source is string str)
            {
                var result = TryParse(str, out var guid, out var revision, out var name);
                // A literal Guid takes priority over name resolution.
                if ((result & ParseResult.Guid) != 0)
                {
                    m_value.Id = guid;
                }
                else if ((result & ParseResult.Name) != 0)
                {
                    m_value.Id = CosmosInterface.GetId(name, true);
                }

                if ((result & ParseResult.Revision) != 0)
                {
                    m_value.Revision = revision;
                }
                else
                {
                    // When the text gives no revision, it is taken from the package found for the
                    // ID; if none is found, it stays at its default.
                    var package = CosmosInterface.GetPackage(m_value, true);
                    if (package != null)
                    {
                        m_value.Revision = package.Identity.Revision;
                    }
                }
            }
            else if (source is GH_String ghs)
            {
                // A GH_String is unwrapped and parsed as plain text.
                return CastFrom(ghs.Value);
            }

            return IsValid;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Only conversion to CosmosInterface.ID is supported; every other target type reports
            // failure.
            if (target is CosmosInterface.ID)
                target = (Q)Convert.ChangeType(m_value, typeof(Q));
            else
                return false;

            return true;
        }

        public override IGH_Goo Duplicate()
        {
            return new CosmosIDGoo(Value);
        }

        public override string ToString()
        {
            // Example output: the resolved name, then the Guid, then " / 7" when the revision is
            // 7. A Guid.Empty ID prints "Empty".
            return Value.Id != Guid.Empty
                ? $"{CosmosInterface.GetName(m_value.Id, true)} {m_value.Id} / {m_value.Revision}"
                : "Empty";
        }

        private static ParseResult TryParse(string @in, out Guid id, out int revision, out string name)
        {
            id = Guid.Empty;
            revision = 0;
            name = "";

            if (String.IsNullOrEmpty(@in))
                return ParseResult.None;

            // Only the first two parts are used: the name or Guid, then the revision. Any further
            // slashes are ignored.
            var parts = @in.Split('/');

            if (!parts.Any())
                return ParseResult.None;

            var nameOrId = parts[0].Trim();
            var parseResult = ParseResult.Name;

            if (Guid.TryParse(nameOrId, out var parsedGuid))
            {
                id = parsedGuid;
                parseResult |= ParseResult.Guid;
            }
            else
            {
                name = nameOrId;
                parseResult |= ParseResult.Name;
            }

            // Example: "SomeName / 3" gives the Name and Revision flags with revision 3. A second
            // part that is not numeric leaves the revision at 0 with no Revision flag.
            if (parts.Length > 1 && Int32.TryParse(parts[1].Trim(), out var parsedInt))
            {
                revision = parsedInt;
                parseResult |= ParseResult.Revision;
            }

            return parseResult;
        }
    }

    public class CosmosIDProxy : IGH_GooProxy
    {
        private readonly CosmosIDGoo _owner;

        public CosmosIDProxy(CosmosIDGoo owner)
        {
            _owner = owner;
        }

        [
        Category("Asset"),
        Description("Id"),
        RefreshProperties(RefreshProperties.All)
        ]
        public Guid Id
        {
            get => _owner.Value.Id;
            // Keeps the current revision and replaces only the Guid.
            set => _owner.Value = new CosmosInterface.ID(value, _owner.Value.Revision);
        }

        [
        Category("Asset"),
        Description("Revision"),
        RefreshProperties(RefreshProperties.All)
        ]
        public int Revision
        {
            get => _owner.Value.Revision;
            set => _owner.Value = new CosmosInterface.ID(_owner.Value.Id, value);
        }

        [
        Category("Asset"),
        Description("Name"),
        RefreshProperties(RefreshProperties.All)
        ]
        public string Name
        {
            get => CosmosInterface.GetName(_owner.Value.Id, true);
            // Re-parses through CastFrom, which also replaces the revision, using the package's
            // revision when the text gives none.
            set => _owner.CastFrom(value);
        }

        [
        Description("Description of target data type")
        ]
        public string TypeDescription => _owner.TypeDescription;

        [
        Description("Name of target data type")
        ]
        public string TypeName => _owner.TypeName;

        [
        Browsable(false)
        ]
        public IGH_Goo ProxyOwner => _owner;

        [
        Description("Validity of target data")
        ]
        public bool Valid => _owner.Value.IsValid;

        [
        Browsable(false)
        ]
        public string UserString
        {
            get => _owner.ToString();
            // Edits to the user string are ignored; text input is handled by FromString.
            set { }
        }

        [
        Browsable(false)
        ]
        public bool IsParsable => true;

        public void Construct()
        {
        }

        public string FormatInstance()
        {
            return _owner.ToString();
        }

        public bool FromString(string @in)
        {
            return _owner.CastFrom(@in);
        }

        public string MutateString(string @in)
        {
            return @in;
        }
    }
}
