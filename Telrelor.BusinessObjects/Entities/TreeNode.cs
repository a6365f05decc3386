/*
 * Node of a hierarchy in which "Data" nodes, and "WELL" nodes with no data descendants, hold their
 * own EndDate and IsLive, while other nodes derive both from their data descendants. Descendants
 * walks Children recursively and builds a new list on every access, so IsDataType, EndDate and
 * IsLive on upper nodes recompute over the whole subtree each time. Parent links are set from
 * outside and read by GetParent to climb to the nearest ancestor of a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrelor.BusinessObjects.Entities {
    public class TreeNode {
        public const string DataType = "Data";

        public virtual string Type {
            get;
            set;
        }

        public virtual int AccessLevel {
            get;
            set;
        }

        public virtual string Name {
            get;
            set;
        }

        public virtual string Path {
            get;
            set;
        }

        public virtual decimal Latitude {
            get;
            set;
        }

        public virtual decimal Longitude {
            get;
            set;
        }

        public virtual int? UserLimit {
            get;
            set;
        }

        public virtual List<string> Header {
            get;
            set;
        }

        public virtual string LoggerName {
            get;
            set;
        }

        /// <summary>
        /// A WELL counts as data only while it has no data descendants: a WELL whose child is a
        /// "Data" node is non-data, and so is a WELL above another childless WELL, since that inner
        /// WELL counts as data.
        /// </summary>
        public virtual bool IsDataType {
            get {
                return Type == TreeNode.DataType || (Type == "WELL" && DataDescendants.Count() == 0);
            }
        }

        public virtual bool? HasData {
            get;
            set;
        }

        protected DateTime? endDate;

        public virtual DateTime? EndDate {
            get {
                if (IsDataType) {
                    return this.endDate;
                } else {
                    // Latest non-null endDate among data descendants; Max over an empty sequence
                    // of nullable dates returns null, so a node without dated data descendants
                    // gives null.
                    return DataDescendants.Where(d => d.endDate.HasValue).Max(d => d.endDate);
                }
            }
            set {
                // Setting on a non-data node throws because its value is always computed; a WELL
                // that gains a data child turns non-data, and its stored endDate is then ignored.
                if (!IsDataType) {
                    throw new Exception(string.Format("Only '{0}' Type nodes can have EndDate assigned", TreeNode.DataType));
                }
                this.endDate = value;
            }
        }

        protected bool isLive;

        public virtual bool IsLive {
            get {
                if (IsDataType) {
                    return isLive;
                } else {
                    // True if any data descendant is live; a non-data node without data
                    // descendants reports false.
                    return DataDescendants.Any(d => d.IsLive);
                }
            }
            set {
                if (!IsDataType) {
                    throw new Exception(string.Format("Only '{0}' Type nodes can have IsLive assigned", TreeNode.DataType));
                }
                this.isLive = value;
            }
        }

        /// <summary>
        /// Any code can set the parent, but only this class and subclasses can read it; nothing
        /// keeps it in step with Children.
        /// </summary>
        public TreeNode Parent {
            protected get;
            set;
        }

        public virtual List<TreeNode> Children {
            get;
            set;
        }

        public virtual IEnumerable<TreeNode> DataChildren {
            get {
                // Null or empty Children give a new empty list rather than null.
                if (this.Children != null && this.Children.Count > 0) {
                    return this.Children.Where(c => c.IsDataType);
                } else {
                    return new List<TreeNode>();
                }
            }
        }

        public virtual IEnumerable<TreeNode> NonDataChildren {
            get {
                if (this.Children != null && this.Children.Count > 0) {
                    return this.Children.Where(c => !c.IsDataType);
                } else {
                    return new List<TreeNode>();
                }
            }
        }

        /// <summary>
        /// Direct children come first, then each child's own Descendants in child order; e.g.
        /// children A and B, with A1 under A and B1 under B, give A, B, A1, B1.
        /// </summary>
        public virtual IEnumerable<TreeNode> Descendants {
            get {
                List<TreeNode> descendants = new List<TreeNode>();
                if (this.Children != null) {
                    descendants.AddRange(this.Children);
                    descendants.AddRange(this.Children.SelectMany(c => c.Descendants));
                }
                return descendants;
            }
        }

        public virtual IEnumerable<TreeNode> DataDescendants {
            get {
                return this.Descendants.Where(d => d.IsDataType);
            }
        }

        public virtual IEnumerable<TreeNode> NonDataDescendants {
            get {
                return this.Descendants.Where(d => !d.IsDataType);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor, not the node itself, whose Type is in Types; null Types or
        /// reaching the root gives null, so a call with no arguments climbs to the root and returns
        /// null.
        /// </summary>
        public virtual TreeNode GetParent(params string[] Types) {
            if (Types != null && this.Parent != null) {
                if (Types.Contains(this.Parent.Type)) {
                    return this.Parent;
                } else {
                    return this.Parent.GetParent(Types);
                }
            } else {
                return null;
            }
        }
    }
}
