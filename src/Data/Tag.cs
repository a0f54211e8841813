using System;
using System.Runtime.CompilerServices;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;

using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class Tag : ObjectBase, IEquatable<Tag>, IComparable<Tag>, IHasID, IPostProcessed
    {
        #region Fields

        private string _tagValue;
        private ID<Tag> _tagID;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Marks an entity that replays save; a tag of the code, which the data gives no id.
        /// </summary>
        public static readonly Tag IsSavedInReplays = new Tag { StringValue = "IsSavedInReplays" };


        [PropertyMetadata(true, "String Value", "Tag", "String value of the tag")]
        [RequiredString]
        public string StringValue
        {
            set
            {
                // Stored in lowercase, so tags that differ only in case give the same value; a
                // null value throws here.
                _tagValue = value.ToLower();
            }
            get
            {
                return _tagValue;
            }
        }

        /// <summary>
        /// Not written to JSON because its value may change if the hash behind it changes, so it
        /// must be computed again at load time.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)] // We only use this at load time, we don't want to write it back to disk and isn't stable if we change solidhash
        [DirectCopyOnMigration]
        public ID<Tag> TagID
        {
            get
            {
                return _tagID;
            }
            set
            {
                _tagID = value;
            }
        }

        /// <summary>
        /// The tag's index: the value of its id.
        /// </summary>
        [PropertyMetadata(false, "", "", "")]
        [JsonIgnore(JsonIgnore.IgnoreFlags.ReadAndWrite)]
        public int Index
        {
            get
            {
                return _tagID.Value;
            }
        }

        /// <summary>
        /// The index that stands for any tag, and the tags the AI's infrastructure names: none (the
        /// default), the HQ and the experimental buildings.
        /// </summary>
        public const int Any = -1;
        public static readonly Tag Default = new Tag { StringValue = "Default" };
        public static readonly Tag HQ = new Tag { StringValue = "HQ" };
        public static readonly Tag Experimental = new Tag { StringValue = "Experimental" };

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            return _tagValue;
        }

        /// <summary>
        /// Equality, hashing and ordering all use TagID only and ignore StringValue, so two tags
        /// are equal only once their IDs are set.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Tag tag && Equals(tag);
        }

        public override int GetHashCode()
        {
            int hashCode = 1820213366;
            hashCode = hashCode * -1521134295 + _tagID.GetHashCode();
            return hashCode;
        }

        public bool Equals(Tag other)
        {
            // A null other is never equal to this tag.
            return !ReferenceEquals(other, null) && _tagID == other._tagID;
        }

        /// <summary>
        /// Two null tags compare equal, and a null tag never equals a non-null one.
        /// </summary>
        public static bool operator ==(Tag lhs, Tag rhs)
        {
            if (ReferenceEquals(lhs, null))
            {
                return ReferenceEquals(rhs, null);
            }
            else if (ReferenceEquals(rhs, null))
            {
                return false;
            }
            return lhs.TagID == rhs.TagID;
        }
        public static bool operator !=(Tag lhs, Tag rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Orders tags by ID, not alphabetically by string.
        /// </summary>
        public int CompareTo(Tag other)
        {
            return _tagID.CompareTo(other._tagID);
        }

        /// <summary>
        /// The ids are worked out again whenever game data loads.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            TagsHelper.AssignTagIDs(attributeDB);
        }

        #endregion Methods
    }
}
