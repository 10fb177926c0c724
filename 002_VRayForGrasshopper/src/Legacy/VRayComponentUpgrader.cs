/*
 * Base for the camera upgraders: it stores the version stamp and the from and to GUIDs that
 * IGH_UpgradeObject exposes, and supplies the steps each Upgrade override chains. Each override
 * rewires first and calls Replace last. RewireIncomming and RewireIncommingCasted move wires,
 * expressions and persistent data from old input slots to new ones, and RewireOutgoing gives
 * downstream wires to the new outputs. CreateDirToPlaneMigrationCluster separately builds a hidden
 * cluster with Position and Target inputs and a Plane output.
 */
using System;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using System.Drawing;
using System.Globalization;
using Microsoft.CSharp.RuntimeBinder;

namespace VRayForGrasshopper.Legacy
{
	public abstract class VRayComponentUpgrader : IGH_UpgradeObject
	{
		/// <summary>
		/// new Guid(string) throws FormatException on a malformed string, so a bad literal fails
		/// when the upgrader is constructed.
		/// </summary>
		protected VRayComponentUpgrader(DateTime version, string from, string to)
		{
			UpgradeFrom = new Guid(from);
			UpgradeTo = new Guid(to);
			Version = version;
		}

		public DateTime Version { get; private set; }

		public Guid UpgradeFrom { get; private set; }

		public Guid UpgradeTo { get; private set; }

		abstract public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);

		/// <summary>
		/// Unlike RewireIncomming, this copies no expression, and it converts each stored item
		/// through IConvertible instead of requiring identical goo types.
		/// </summary>
		public void RewireIncommingCasted<FromGoo, F, ToGoo, T>(IGH_Component from, IGH_Component to, int fromIndex, int toIndex)
			where FromGoo : GH_Goo<F>
			where F : IConvertible
			where ToGoo : GH_Goo<T>, new()
			where T : IConvertible
		{
			// Identical goo types need no conversion, so the plain path is used, which also copies
			// expressions.
			if (typeof(FromGoo) == typeof(ToGoo))
			{
				RewireIncomming(from, to, new int[,] { { fromIndex, toIndex } });
				return;
			}

			if (from == null || to == null)
				return;

			// An index past the end of either input list skips the whole move without error.
			var src = fromIndex < from.Params.Input.Count ? from.Params.Input[fromIndex] : null;
			var trg = toIndex < to.Params.Input.Count ? to.Params.Input[toIndex] : null;
			if (src == null || trg == null ) return;

			// First rewire existing sources
			foreach (var connection in src.Sources)
			{
				trg.AddSource(connection);
			}

			// Ok, now let's move the volatile data
			var persistentSrc = src as GH_PersistentParam<FromGoo>;
			var persistentTrg = trg as GH_PersistentParam<ToGoo>;
			// Params that are not persistent keep the moved wires but receive no stored values.
			if (persistentSrc == null || persistentTrg == null)
				return; // do nothing if not persistent


			VRayGlobal.ClearAndSetPersistentData(persistentTrg, VRayGlobal.DuplicateCast2(persistentSrc.PersistentData, (fromItem) =>
			{
				// Null items pass through as null and are not converted.
				if (fromItem == null)
					return default;
	    
				var toItem = new ToGoo();
				// The value is converted to T with the invariant culture, so the result does not
				// depend on the user's locale, and is then cast into a fresh ToGoo. A failed cast
				// throws, and nothing here catches it, so it propagates out of Upgrade.
				if (!toItem.CastFrom(fromItem.Value.ToType(typeof(T), CultureInfo.InvariantCulture)))
				{ // This is intended to be used with primitive scalar types
					throw new InvalidCastException("Cannot convert goo primitive types");
				}
	            
				return toItem;
	    
			}));
		}

		/// <summary>
		/// Each row of incomming is an old input index followed by a new input index. An array with
		/// fewer than two columns does nothing, and a row with an out-of-range index is skipped.
		/// For each row the method copies wires, then any expression, then persistent data.
		/// </summary>
		public void RewireIncomming(IGH_Component from, IGH_Component to, int[,] incomming)
		{
			if (from == null || to == null || incomming.GetLength(1) < 2)
				return;

			var n = incomming.GetLength(0);
			for (var i = 0; i < n; i++)
			{
				var src = incomming[i, 0] < from.Params.Input.Count ? from.Params.Input[incomming[i, 0]] : null;
				var trg = incomming[i, 1] < to.Params.Input.Count ? to.Params.Input[incomming[i, 1]] : null;

				if (src != null && trg != null)
				{
					// First rewire existing sources
					foreach (var connection in src.Sources)
					{
						trg.AddSource(connection);
					}
					
					// Copy value list
					var exprSrc = src as IGH_ExpressionParameter;
					var exprTrg = trg as IGH_ExpressionParameter;
					if (exprSrc != null && exprTrg != null)
					{
						exprTrg.Expression = exprSrc.Expression;
					}

					// Ok, now copy the persistent data
					var fromParamType = PersistentParamGooType(src);
					// Persistent data is copied only when both params derive from
					// GH_PersistentParam<>. If only one does, the wires and expression still move.
					if (fromParamType != null)
					{
						var toParamType = PersistentParamGooType(trg);
						if (toParamType != null)
						{
							// Goo types are compared by GUID. A mismatch throws outside the try
							// block, so it ends the upgrade instead of being swallowed.
							if (fromParamType.GUID != toParamType.GUID)
							{ // This is intended to be used with non-convertable types
								throw new InvalidOperationException("Incompatible persistent data - call RewireIncommingCasted()");
							}
							try
							{
								// Use dynamic
								dynamic dynTrg = trg;
								dynamic dynSrc = src;
								VRayGlobal.ClearAndSetPersistentData(dynTrg, dynSrc.PersistentData);
							}
							catch (Exception)
							{
								// Do not fail when:
								// - For some reason we cannot copy the persistent data.
								//   Most likely this is because the param doesn't implement a method to traverse its data branches
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each row maps an old output index to a new one, and every recipient of the old output
		/// gains the new output as a source.
		/// </summary>
		public void RewireOutgoing(IGH_Component from, IGH_Component to, int[,] outgoing)
		{
			if (from == null || to == null || outgoing.GetLength(1) < 2)
				return;

			// Rewire to everything who was connected to the that old component,
			// to the new one instead
			var n = outgoing.GetLength(0);
			for (var i = 0; i < n; i++)
			{
				var src = outgoing[i, 0] < from.Params.Output.Count ? from.Params.Output[outgoing[i, 0]] : null;
				var trg = outgoing[i, 1] < to.Params.Output.Count ? to.Params.Output[outgoing[i, 1]] : null;

				if (src != null && trg != null)
				{
					foreach (var recipient in src.Recipients)
					{
						recipient.AddSource(trg);
					}
				}
			}
		}

		/// <summary>
		/// Returns the added node, or null if the document refuses to add it.
		/// </summary>
		public IGH_Component Replace(GH_Document doc, IGH_Component from, IGH_Component to)
		{
			// Insert new one with the position of the old one
			to.Attributes.Pivot = from.Attributes.Pivot;

			// Lock the old one to prevent solving, so inputs doesn't fire for it, but it needs to be kept alive until the end of this upgrader call
			from.Locked = true;
			// Legacy nodes defer their removal to the end of the running solution through
			// Upgraded, while any other IGH_Component is removed immediately.
			var pingImpl = from as VRayComponent;
			if (pingImpl != null)
			{
				pingImpl.Upgraded = true;
			}
			else
			{
				doc.RemoveObject(from, false);
			}

			if (!doc.AddObject(to, false))
			{
				return null;
			}

			return to;
		}


		/// <summary>
		/// Walks up the base chain from the param's runtime type. At the level whose GUID equals
		/// that of the open GH_PersistentParam&lt;&gt; type, it returns the first generic argument;
		/// for a null or non-persistent param it returns null.
		/// </summary>
		public static Type PersistentParamGooType(IGH_Param param)
		{
			if (param == null)
				return null;

			var t = param.GetType();
			var persistentBaseType = typeof(GH_PersistentParam<>);
			do
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == persistentBaseType) // Mono gives Type.GUID empty for types without a Guid attribute
				{
					return t.GenericTypeArguments[0];
				}
				t = t.BaseType;
			} while (t != null);
			return null;
		}

		/// <summary>
		/// Returns null if either component cannot be emitted, if inputs 1 and 2 of pointPlane are
		/// not expression params, or if the document rejects any object.
		/// </summary>
		public static GH_Cluster CreateDirToPlaneMigrationCluster(GH_Document document, IGH_Attributes targetAttrs)
		{
			var plane = Instances.ComponentServer.EmitObject(new Guid("934ede4a-924a-4973-bb05-0dc4b36fae75")) as IGH_Component;
			if (plane == null) return null;

			var pointPlane = Instances.ComponentServer.EmitObject(new Guid("bc3e379e-7206-4e7b-b63a-ff61f4b38a3e")) as IGH_Component;
			if (pointPlane == null) return null;

			var normal = pointPlane.Params.Input[1] as IGH_ExpressionParameter;
			if (normal == null) return null;

			var connection = pointPlane.Params.Input[2] as IGH_ExpressionParameter;
			if (connection == null) return null;

			var hookPos = new GH_ClusterInputHook();
			var hookTarget = new GH_ClusterInputHook();
			var hookOutput = new GH_ClusterOutputHook();

			// Add all object to the document...
			if (!document.AddObject(plane, false) || !document.AddObject(pointPlane, false) ||
				!document.AddObject(hookPos, false) || !document.AddObject(hookTarget, false) ||
				!document.AddObject(hookOutput, false))
			{
				return null;
			}

			// hookPos feeds the first input of both components, and the first output of plane
			// feeds both expression inputs of pointPlane.
			plane.Params.Input[0].AddSource(hookPos);
			plane.Params.Input[1].AddSource(hookTarget);

			pointPlane.Params.Input[0].AddSource(hookPos);
			pointPlane.Params.Input[1].AddSource(plane.Params.Output[0]);
			pointPlane.Params.Input[2].AddSource(plane.Params.Output[0]);

			// Both expressions test x against the zero vector and substitute a unit axis when it
			// is zero.
			normal.Expression = "If(UnitZ┴x={0,0,0}, UnitX, UnitZ┴x)";
			connection.Expression = "if(x={0,0,0}, UnitZ, x)┴If(UnitZ┴x={0,0,0}, UnitX, UnitZ┴x)";

			hookOutput.AddSource(pointPlane.Params.Output[0]);

			var cluster = new GH_Cluster()
			{
				NickName = "Migration",
				PreviewContent = false,
				Hidden = true
			};

			// Clearing the selection first keeps unrelated objects out, since the cluster is built
			// from whatever is selected.
			document.DeselectAll();

			plane.Hidden = true;
			plane.Attributes.Selected = true;

			pointPlane.Hidden = true;
			pointPlane.Attributes.Selected = true;

			hookPos.Attributes.Selected = true;
			hookTarget.Attributes.Selected = true;
			hookOutput.Attributes.Selected = true;	
			
			// Make a cluster out of them
			cluster.CreateFromSelection(document, true, true, true);
		
			// Names are assigned by index after the cluster is built.
			cluster.Params.Input[0].NickName = "Position";
			cluster.Params.Input[1].NickName = "Target";
			cluster.Params.Output[0].NickName = "Plane";

			// Places the cluster to the left of and above the target's pivot. Example: a target
			// pivot of (500, 300) and a cluster width of 120 give a pivot of (290, 240).
			cluster.Attributes.Pivot = new PointF(targetAttrs.Pivot.X - cluster.Attributes.Bounds.Width - 90, targetAttrs.Pivot.Y - 60);
			return cluster;
		}

	}

}
