/*
 * Wraps a native swarm client that connects to a swarm manager, tracks the tags it reports and
 * opens render sessions on network workers. SwarmInterface is a reference-counted singleton:
 * AddRef creates Service on first use, and Release disconnects and destroys it when the count
 * reaches zero. Native callbacks arrive in static methods that raise static events. Connect
 * subscribes the singleton to TagsChanged so that its Tags stay current. Every SwarmSession
 * subscribes to SessionHostsChanged, forwards only messages for its own id, and holds a reference
 * on the singleton until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static VRayAEC.NativeMethods;
using VRay;

namespace VRayForGrasshopper
{
    /// <summary>
    /// The interface to the native swarm code
    /// </summary>
    /// <remarks>
    /// This interface is a singleton. The public interface provides a means
    /// to aquire sessions, or ensure the interface is connected for updates
    /// </remarks>
    internal class SwarmInterface : IDisposable
    {
        /// <summary>
        /// The set of tags available
        /// </summary>
        public IEnumerable<string> Tags { get; private set; } = Enumerable.Empty<string>();

        /// <summary>
        /// The native instance handle
        /// </summary>
        IntPtr instance = IntPtr.Zero;

        /// <summary>
        /// The unmanaged delegates
        /// </summary>
        readonly SwarmTagsChangedDelegate _tagsChanged = TagsChangedCallback;
        /// <summary>
        /// Both callbacks are static methods, but the delegate objects handed to native code are
        /// kept in these fields so they stay reachable as long as this instance does. A delegate
        /// passed to unmanaged code that nothing references can be collected while native code
        /// still calls it. Connect passes _tagsChanged and NewSession passes _listenSession.
        /// </summary>
        readonly SwarmSessionDelegate _listenSession = ListenSessionCallback;

        /// <summary>
        /// Create a SwarmInterface
        /// </summary>
        /// <param name="binDir">The location of the swarm '.exe's</param>
        /// <param name="gitRef">The git reference (IE git hash) of the binaries</param>
        /// <param name="version">The version of the binaries</param>
        public SwarmInterface(string binDir, string gitRef, uint version)
        {
            BinDir = binDir;
            GitRef = gitRef;
            Version = version;
            // The native handle is created at once and is passed to every later native call until
            // Dispose sets it back to zero.
            instance = VRayInterface.VRayAEC_Swarm_Create(version, gitRef, binDir);
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
        /// then does the same teardown.
        /// </summary>
        ~SwarmInterface()
        {
            Dispose(false);
        }

        #region IDisposable Support

        private bool disposedValue = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool a)
        {
            if( !disposedValue ) {
                // The flag is not consulted, so both paths do the same work. Disconnecting first
                // removes this instance's handler from the static TagsChanged event and closes the
                // connection while the handle is still valid.
                Disconnect();
                VRayInterface.VRayAEC_Swarm_Destroy(instance);
                instance = IntPtr.Zero;

                disposedValue = true;
            }
        }

        #endregion

        /// <summary>
        /// Claim a reference to the swarm interface singleton
        /// </summary>
        /// <returns>The number of references now held</returns>
        /// <remarks>Non zero return indicated the singleton is availble for
        /// use, otherwise not</remarks>
        public static int AddRef()
        {
            // The first call creates Service from the global SDK path and the engine's build and
            // version; later calls only raise the count, so two callers see 1 then 2 and share one
            // instance. AddRef does not connect: Connect must still be called on Service to
            // receive tags.
            lock (refLock) {
                nRefs++;
                if(Service == null) {
                    Service = new SwarmInterface(VRayGlobal.AppSDKPath, VRayGlobal.infoRenderEngine.Build, (uint)VRayGlobal.infoRenderEngine.VersionCode);
                }
                return nRefs;
            }
        }

        /// <summary>
        /// Release a reference to the swarm interface singleton
        /// </summary>
        /// <returns>The number of references left held</returns>
        public static int Release()
        {
            // Each call undoes one AddRef. With two holders, the first Release leaves 1 and
            // changes nothing; the second disconnects, disposes and clears Service, so a later
            // AddRef builds a new one starting again from a count of 1.
            lock (refLock) {
                nRefs--;
                if( nRefs <= 0 ) {
                    Service.Disconnect();
                    Service.Dispose();
                    Service = null;
                    nRefs = 0;
                }

                return nRefs;
            }
        }

        /// <summary>
        /// Connect to a given swarm manager
        /// </summary>
        /// <param name="address">The address (IP or name) of the swarm manager</param>
        /// <returns>True, if the interface managed to connect to the swarm manager, otherwise false</returns>
        public bool Connect(string address = null)
        {
            // The native call returns 0 on success. It receives the static tags callback and no
            // user data, so tag updates reach managed code only through the static TagsChanged
            // event.
            var connected = VRayInterface.VRayAEC_Swarm_Connect(instance, address, _tagsChanged, IntPtr.Zero) == 0;

            if(connected) {
                var del = new SwarmLifeChangedDelegate(Service_TagsChanged);
                // Delegates to the same method on the same target compare equal, so this check
                // keeps repeated Connect calls from subscribing the handler more than once.
                if (TagsChanged == null || !TagsChanged.GetInvocationList().Contains(del) ) {
                    TagsChanged += del;
                }
            }

            return connected;
        }

        /// <summary>
        /// Disconnect from swarm manager
        /// </summary>
        public void Disconnect()
        {
            // Removing a handler that was never added has no effect, so Disconnect may run before
            // Connect or repeatedly.
            TagsChanged -= new SwarmLifeChangedDelegate(Service_TagsChanged);
            VRayInterface.VRayAEC_Swarm_Disconnect(instance);
        }

        /// <summary>
        /// Get the swarm web UI address
        /// </summary>
        /// <returns>The http(s) address of the swarm web ui</returns>
        public string GetWebUrl()
        {
            string url = null;
            // The native side hands the address back through the callback; if the callback never
            // runs, null is returned.
            VRayInterface.VRayAEC_Swarm_GetWebUrl(instance,
                (s) => url = s
            );
            return url;
        }

        /// <summary>
        /// Create a new swarm session
        /// </summary>
        /// <param name="engine">The render engine to use</param>
        /// <param name="allowWorker">Allow the session to use the localhost as a worker</param>
        /// <param name="tags">The set of tags for this session</param>
        /// <returns>An opaque identifier (should not be kept beyond this session), or null, if a session could not be created</returns>
        public SwarmSession NewSession(VRayInterface.SwarmEngine engine = VRayInterface.SwarmEngine.Cpu, bool allowWorker = true, IEnumerable<string> tags = null)
        {
            // A null tag set becomes empty, and the sequence is materialized once so the native
            // call gets a fixed array and its length.
            if (tags == null) tags = new string[0];
            var tt = tags.ToArray();

            string id = null;
            // _listenSession is registered so that host changes for this session come back through
            // ListenSessionCallback. The id arrives through the last callback and stays null if
            // that callback never runs.
            VRayInterface.VRayAEC_Swarm_NewSession(instance, engine, allowWorker ? 1 : 0, tt, (ulong)tt.Length, _listenSession, IntPtr.Zero,
                (s) => id = s
            );
            // The SwarmSession constructor takes its own reference on the singleton, so each
            // returned session keeps Service alive until it is disposed.
            return new SwarmSession(id, tags);
        }

        /// <summary>
        /// Modify a swarm session
        /// </summary>
        /// <param name="session">The session identifier</param>
        /// <param name="add">Tags to add</param>
        /// <param name="rem">Tags to remove</param>
        public void ModifySession(string session, IEnumerable<string> add, IEnumerable<string> rem)
        {
            // Each tag becomes a native UTF-8 string pointer. The two pointer arrays are pinned so
            // the addresses placed in the SwarmLifeUpdate record cannot move during the call.
            var marshaller = Utf8Marshaller.GetInstance(null);
            var a = add.Select(s => marshaller.MarshalManagedToNative(s)).ToArray();
            var r = rem.Select(s => marshaller.MarshalManagedToNative(s)).ToArray();
            var pa = GCHandle.Alloc(a, GCHandleType.Pinned);
            var pr = GCHandle.Alloc(r, GCHandleType.Pinned);
            // The counts enumerate add and rem a second time, so both sequences must yield the
            // same items on every enumeration.
            var lifeUpdate = new VRayInterface.SwarmLifeUpdate() {
                Born = pa.AddrOfPinnedObject(),
                NumBorn = (ulong)add.Count(),
                Died = pr.AddrOfPinnedObject(),
                NumDied = (ulong)rem.Count()
            };

            VRayInterface.VRayAEC_Swarm_ModifySession(instance, session, ref lifeUpdate);
            // The pins are released as soon as the call returns, so the native side may read the
            // Born and Died arrays only during the call.
            pa.Free();
            pr.Free();
            foreach (var p in a.Concat(r)) marshaller.CleanUpNativeData(p);
        }

        /// <summary>
        /// Stop a swarm session
        /// </summary>
        /// <param name="session">The session identifier</param>
        /// <returns>True, if successful, otherwise false</returns>
        public bool StopSession(string session)
        {
            return VRayInterface.VRayAEC_Swarm_StopSession(instance, session) == 0;
        }

        #region Internal interface

        /// <summary>
        /// The location of the binaries
        /// </summary>
        public string BinDir { get; private set; }

        /// <summary>
        /// The git ref
        /// </summary>
        public string GitRef { get; private set; }

        /// <summary>
        /// The Swarm binary version
        /// </summary>
        public uint Version { get; private set; }

        /// <summary>
        /// Flag indicating if the TagsChanged handler has been fired during this session
        /// </summary>
        public bool TagsAcquired { get; private set; }

        /// <summary>
        /// Tags changed delegates
        /// </summary>
        internal delegate void SwarmLifeChangedDelegate(object sender, SwarmLifeChangedEventArgs args);
        public static event SwarmLifeChangedDelegate TagsChanged;
        internal delegate void SwarmSessionHostsChangedDelegate(object sender, string session, SwarmLifeChangedEventArgs args);
        public static event SwarmSessionHostsChangedDelegate SessionHostsChanged;

        private void Service_TagsChanged(object sender, SwarmLifeChangedEventArgs args)
        {
            TagsAcquired = true;
            // Applies the update as a difference and then a union. For example, Tags {a, b} with
            // Died {b} and Born {c} gives {a, c}. A tag listed in both ends up present because
            // Born is applied last. ToArray stores a snapshot rather than a lazy query.
            Tags = Tags.Except(args.Died).Union(args.Born).ToArray();
        }

        /// <summary>
        /// Actual tags changed handler
        /// </summary>
        /// <param name="lifeUpdate">The tags changed records</param>
        /// <param name="ud">User data passed at time of registration</param>
        private static void TagsChangedCallback(ref VRayInterface.SwarmLifeUpdate lifeUpdate, IntPtr ud)
        {
            // Raised with a null sender to every subscriber, including the singleton's
            // Service_TagsChanged once Connect has added it.
            TagsChanged?.Invoke(null, new SwarmLifeChangedEventArgs(lifeUpdate.GetBorn(), lifeUpdate.GetDied()));
        }

        private static void ListenSessionCallback(
            string sessionId, VRayInterface.SwarmSessionMessageType message,
            ref VRayInterface.SwarmLifeUpdate lifeUpdate,
            string hint,
            IntPtr[] hostInfo, ulong numHostInfo,
            IntPtr ud)
        {
            // Only host-change messages are forwarded; other message types, the hint and the host
            // info records are ignored.
            if( message == VRayInterface.SwarmSessionMessageType.ChangeHosts ) {
                SessionHostsChanged?.Invoke(null, sessionId, new SwarmLifeChangedEventArgs(lifeUpdate.GetBorn(), lifeUpdate.GetDied()));
            }
        }

        #endregion

        /// <summary>
        /// Reference counter for ownership
        /// </summary>
        static int nRefs = 0;

        /// <summary>
        /// Guards the reference counter and the singleton
        /// </summary>
        static readonly object refLock = new object();

        /// <summary>
        /// Singleton instance of swarm service
        /// </summary>
        public static SwarmInterface Service { get; private set; } = null;
    }

    /// <summary>
    /// Top-level session container type. Only exists when connected
    /// to one of the swarm managers
    ///
    /// The user may create more than one session, however each
    /// connects independently to the swarm master. In can be most
    /// efficient to have multiple instances use the same session
    /// </summary>
    internal class SwarmSession : IDisposable
    {
        /// <summary>
        /// Create a swarm session tag wrapper
        /// </summary>
        /// <param name="_id">The session id</param>
        /// <param name="tags">The tags used to create it</param>
        public SwarmSession(string _id, IEnumerable<string> tags)
        {
            Id = _id;
            Tags = tags ?? Enumerable.Empty<string>();

            // Creates the singleton if none exists and keeps it alive for this session's lifetime;
            // Dispose releases the reference.
            SwarmInterface.AddRef();
            SwarmInterface.SessionHostsChanged += Service_SessionHostsChanged;
        }

        ~SwarmSession()
        {
            Dispose(false);
        }

        #region IDisposable Support

        private bool disposedValue = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool a)
        {
            if( !disposedValue ) {
                // Stop uses SwarmInterface.Service, so it must run before Release, which may
                // dispose the singleton and set Service to null.
                Stop();
                SwarmInterface.Release();
                disposedValue = true;
            }
        }

        #endregion

        /// <summary>
        /// Delegate type for the session component hosts changed event
        /// </summary>
        internal delegate void HostsChangedDelegate(object sender, SwarmLifeChangedEventArgs args);
        public event HostsChangedDelegate HostsChanged;

        /// <summary>
        /// Stop the sesssion
        /// </summary>
        public void Stop()
        {
            // Unsubscribing stops host changes from being forwarded, and clearing Id afterwards
            // means no later event can match this session.
            SwarmInterface.SessionHostsChanged -= Service_SessionHostsChanged;
            if (Id != null) SwarmInterface.Service.StopSession(Id);
            Id = null;
            Tags = Enumerable.Empty<string>();
        }

        /// <summary>
        /// Modify the session with differing tags
        /// </summary>
        /// <param name="newTags">The new tags (NOT a MODIFICATION!)</param>
        public void Modify(IEnumerable<string> newTags)
        {
            // These are lazy queries bound to the previous Tags object. They are evaluated when
            // tested and again inside ModifySession, so replacing Tags on the next line does not
            // change them. For example, Tags {a, b} and newTags {b, c} give toAdd {c} and toRem
            // {a}. Equal sets give nothing, and no native call is made.
            var toAdd = newTags.Except(Tags);
            var toRem = Tags.Except(newTags);
            if( toAdd.Any() || toRem.Any() ) {
                Tags = newTags;
                SwarmInterface.Service.ModifySession(Id, toAdd, toRem);
            }
        }

        /// <summary>
        /// Update the active hosts in this renderer
        /// </summary>
        /// <param name="renderer">The renderer to update</param>
        /// <param name="hosts">The hosts that changed</param>
        public void UpdateHosts(VRayRenderer renderer, SwarmLifeChangedEventArgs hosts)
        {
            // Hosts reported as born are added before hosts reported as died are removed.
            renderer.AddHosts(hosts.AllBorn);
            renderer.RemoveHosts(hosts.AllDied);
        }

        /// <summary>
        /// The session identifier
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Tags made up the session
        /// </summary>
        public IEnumerable<string> Tags { get; private set; }

        /// <summary>
        /// Handle the session hosts changed event, by forwarding to any
        /// active hosts changed event handlers
        /// </summary>
        private void Service_SessionHostsChanged(object sender, string sessionId, SwarmLifeChangedEventArgs args)
        {
            // Every session receives the static event for all sessions. Comparing ids forwards
            // only this session's updates, with this session as the sender.
            if( Id == sessionId ) {
                HostsChanged?.Invoke(this, args);
            }
        }
    }
}
