/*
 * Tracks and switches the window station of the process and the desktop of one thread through
 * Win32 calls, as a single shared instance reached via Current. The instance records the handles
 * it found at creation as defaults, keeps the current handles and names in fields, and Reset
 * returns to the defaults. The public setters open the target by name; if that throws, they open
 * it with only the rights needed to edit its security, append allow entries for the current user
 * to its DACL through AddAllowedACEToUserObj, and open it again with full rights. The private
 * overloads then switch to the new handle, update the names and dispose the replaced handle unless
 * it is a default.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Garvovex.Windows.Win32;
using Garvovex.Windows.Win32.SafeHandles;

namespace Garvovex.Diagnostics
{
    public sealed class WindowStationAndDesktop : IDisposable
    {
        private static WindowStationAndDesktop _current;

        /// <summary>
        /// Handles found at creation; a switch never disposes them, only Dispose does, so Reset can
        /// always return to them.
        /// </summary>
        private readonly SafeWindowStationHandle _defaultHWindowStation;

        private readonly SafeDesktopHandle _defaultHDesktop;

        /// <summary>
        /// Name of the current window station; _desktop keeps the desktop in station\desktop form.
        /// </summary>
        private string _windowStation;

        private string _desktop;

        public static WindowStationAndDesktop Current
        {
            get
            {
                // CompareExchange installs the new instance only if _current is still null and
                // returns the previous value, null when this call won, so the trailing ?? _current
                // returns whichever instance was installed. A caller that loses the race builds an
                // instance that is dropped and later finalized.
                return _current ?? System.Threading.Interlocked.CompareExchange(ref _current, new WindowStationAndDesktop(), (WindowStationAndDesktop)null) ??
                       _current;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these are already set when it
        /// copies them as defaults. The desktop is the one of the thread that first reads Current.
        /// </summary>
        private SafeWindowStationHandle _hWindowStation = NativeMethods.GetProcessWindowStation();
        private SafeDesktopHandle _hDesktop = NativeMethods.GetThreadDesktop(NativeMethods.GetCurrentThreadId());

        private WindowStationAndDesktop()
        {
            _defaultHWindowStation = _hWindowStation;
            _defaultHDesktop = _hDesktop;

            _windowStation = NativeMethods.GetUserObjectInformation(_hWindowStation, UserObjectInformationIndex.Name);
            _desktop = _windowStation + '\\' + NativeMethods.GetUserObjectInformation(_hDesktop, UserObjectInformationIndex.Name);
        }

        ~WindowStationAndDesktop()
        {
            Dispose();
        }

        public string WindowStationName
        {
            get
            {
                return _windowStation;
            }
        }

        public string DesktopName
        {
            get
            {
                // Strips the station prefix: Station\Desk gives Desk.
                return _desktop.Substring(_desktop.IndexOf('\\') + 1);
            }
        }

        public string WindowStationAndDesktopName
        {
            get
            {
                return _desktop;
            }
        }

        public void SetWindowStation(string newWindowStation)
        {
            // Names are compared ignoring case, and a match leaves the current handle in place.
            if (_windowStation.Equals(newWindowStation, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            SetWindowStation(
                () =>
                {
                    // The first open asks for full rights; any exception from it leads to the
                    // fallback that grants the current user access and retries.
                    try
                    {
                        return NativeMethods.OpenWindowStation(
                            newWindowStation,
                            true,
                            WindowStationRights.All);
                    }
                    catch
                    {
                        // ReadControl and WriteDac are the rights AddAllowedACEToUserObj needs to
                        // read and rewrite the DACL; this handle is disposed whether or not the
                        // edit succeeds, and a failing retry throws to the caller.
                        var hWindowStation = NativeMethods.OpenWindowStation(
                            newWindowStation,
                            false,
                            WindowStationRights.ReadControl | WindowStationRights.WriteDac);
                        try
                        {
                            AddCurrentUserACEToWindowStation(hWindowStation);
                        }
                        finally
                        {
                            if (hWindowStation != null)
                            {
                                hWindowStation.Dispose();
                            }
                        }

                        return NativeMethods.OpenWindowStation(
                            newWindowStation,
                            true,
                            WindowStationRights.All);
                    }
                });
        }

        public void SetDesktop(string newDesktop)
        {
            // A name without a backslash is qualified with the current station only for this
            // comparison; OpenDesktop below receives newDesktop as given.
            var fullNewDesktop = newDesktop.IndexOf('\\') >= 0 ? newDesktop : _windowStation + '\\' + newDesktop;
            if (_desktop.Equals(fullNewDesktop, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            SetDesktop(
                () =>
                {
                    try
                    {
                        return NativeMethods.OpenDesktop(
                            newDesktop,
                            OpenDesktopFlags.AllowOtherAccountHook,
                            true,
                            DesktopRights.All);
                    }
                    catch
                    {
                        // Same fallback as for the window station, opening with ReadControl and
                        // WriteDac plus object read and write rights, then retrying with full
                        // rights and the hook flag.
                        var hDesktop = NativeMethods.OpenDesktop(
                            newDesktop,
                            OpenDesktopFlags.None,
                            false,
                            DesktopRights.ReadControl | DesktopRights.WriteDac | DesktopRights.ReadObjects | DesktopRights.WriteObjects);
                        try
                        {
                            AddCurrentUserACEToDesktop(hDesktop);
                        }
                        finally
                        {
                            if (hDesktop != null)
                            {
                                hDesktop.Dispose();
                            }
                        }

                        return NativeMethods.OpenDesktop(
                            newDesktop,
                            OpenDesktopFlags.AllowOtherAccountHook,
                            true,
                            DesktopRights.All);
                    }
                });
        }

        public void Reset()
        {
            // Once Dispose has closed the defaults they cannot be reapplied, so Reset throws
            // instead.
            if (_defaultHDesktop.IsClosed || _defaultHWindowStation.IsClosed)
            {
                throw new ObjectDisposedException(objectName: null, message: null);
            }

            // The station goes first because SetDesktop builds the desktop name from
            // _windowStation.
            SetWindowStation(() => _defaultHWindowStation);
            SetDesktop(() => _defaultHDesktop);
        }

        private void SetDesktop(Func<SafeDesktopHandle> code)
        {
            // The name is read and the thread switched before any field is written, so a failure
            // leaves _hDesktop and _desktop as they were and disposes only the new handle.
            var hDesktop = code();
            var currentDesktop = _hDesktop;
            try
            {
                var newDesktopName = _windowStation + '\\' + NativeMethods.GetUserObjectInformation(hDesktop, UserObjectInformationIndex.Name);
                NativeMethods.SetThreadDesktop(hDesktop);
                _hDesktop = hDesktop;
                _desktop = newDesktopName;
            }
            catch
            {
                hDesktop.Dispose();
                /* Rethrow exception */
                throw;
            }

            // Skipping the defaults keeps them open for Reset, including when Reset reapplies a
            // default that was already current.
            if (currentDesktop != null && currentDesktop != _defaultHDesktop)
            {
                currentDesktop.Dispose();
            }
        }

        private void SetWindowStation(Func<SafeWindowStationHandle> code)
        {
            // Same order as SetDesktop: open, read the name, switch the process station, then
            // commit the fields; on failure only the new handle is disposed.
            var hWindowStation = code();
            var currentWindowStation = _hWindowStation;
            try
            {
                var newWindowStationName = NativeMethods.GetUserObjectInformation(hWindowStation, UserObjectInformationIndex.Name);
                NativeMethods.SetProcessWindowStation(hWindowStation);

                _hWindowStation = hWindowStation;
                _windowStation = newWindowStationName;
            }
            catch
            {
                hWindowStation.Dispose();
                /* Rethrow exception */
                throw;
            }

            if (currentWindowStation != null && currentWindowStation != _defaultHWindowStation)
            {
                currentWindowStation.Dispose();
            }
        }

        private static void AddAllowedACEToUserObj(SafeHandle usrObj, Action<RawAcl> code)
        {
            // Reads the DACL as a self-relative security descriptor, lets code edit the parsed ACL
            // in place, then serializes the whole descriptor and writes back only its DACL. The
            // handle needs ReadControl and WriteDac, which the fallback opens request.
            var buffer = NativeMethods.GetUserObjectSecurity(usrObj, SecurityInformation.Dacl);
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(buffer, 0);
            var dacl = descriptor.DiscretionaryAcl;

            code(dacl);

            var buffer2 = new byte[descriptor.BinaryLength];
            descriptor.GetBinaryForm(buffer2, 0);
            NativeMethods.SetUserObjectSecurity(usrObj, SecurityInformation.Dacl, buffer2);
        }

        private static void AddCurrentUserACEToDesktop(SafeDesktopHandle usrObj)
        {
            // The new entry is keyed to the current user's SID, so a missing identity or SID
            // throws InvalidOperationException before the DACL is touched.
            var currentUserIdentity = WindowsIdentity.GetCurrent();
            if (currentUserIdentity == null)
            {
                throw new InvalidOperationException();
            }

            var currentUser = currentUserIdentity.User;
            if (currentUser == null)
            {
                throw new InvalidOperationException();
            }

            AddAllowedACEToUserObj(usrObj, acl =>
            {
                var newAce = new CommonAce(AceFlags.None, AceQualifier.AccessAllowed,
                accessMask: 0xF01FF,
                    sid: currentUser, isCallback: false, opaque: null);
                // Inserting at acl.Count appends after all existing entries, so entries earlier in
                // the list are still evaluated first.
                acl.InsertAce(acl.Count, newAce);
            });
        }
        private static void AddCurrentUserACEToWindowStation(SafeWindowStationHandle usrObj)
        {
            var currentUserIdentity = WindowsIdentity.GetCurrent();
            if (currentUserIdentity == null)
            {
                throw new InvalidOperationException();
            }

            var currentUser = currentUserIdentity.User;
            if (currentUser == null)
            {
                throw new InvalidOperationException();
            }

            AddAllowedACEToUserObj(usrObj, acl =>
            {
                // Two entries are added for the station: this inherit-only one applies not to the
                // station but to objects created within it, such as desktops, and the next applies
                // to the station itself without being passed on.
                var newAce = new CommonAce(
                    AceFlags.ObjectInherit | AceFlags.ContainerInherit | AceFlags.InheritOnly,
                    AceQualifier.AccessAllowed,
                    accessMask: unchecked((int)0xF0000000),
                    sid: currentUser, isCallback: false, opaque: null);
                acl.InsertAce(acl.Count, newAce);
                newAce = new CommonAce(
                    AceFlags.NoPropagateInherit,
                    AceQualifier.AccessAllowed,
                    accessMask: 0xF037F,
                    sid: currentUser, isCallback: false, opaque: null);
                acl.InsertAce(acl.Count, newAce);
            });
        }

        public void Dispose()
        {
            // Disposes current and default handles alike; with no switch made they are the same
            // handle objects, and disposing a SafeHandle again has no further effect. The
            // finalizer calls this too.
            _hWindowStation.Dispose();
            _hDesktop.Dispose();

            _defaultHWindowStation.Dispose();
            _defaultHDesktop.Dispose();
        }
    }
}
