using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace LanriNix.NetClient
{
     /// <summary>
     /// This class authenticates a network connection with HostUser on the server using Windows Authentication.
     /// </summary>
    [System.Security.SecuritySafeCritical]
    class ClientAuthentication : IDisposable
    {
        #region sspi declarations

        // Status constants.
        const int SEC_E_OK = 0;
        const int SECPKG_CRED_OUTBOUND = 0x00000002;
        const int SECURITY_NATIVE_DREP = 0x00000010;
        const int SEC_I_CONTINUE_NEEDED = 0x00090312;
        const int SEC_I_COMPLETE_NEEDED = 0x00090313;
        const int SEC_I_COMPLETE_AND_CONTINUE = 0x00090314;
        const int ISC_REQ_CONFIDENTIALITY = 0x00000010;

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int AcquireCredentialsHandle(
              string pszPrincipal,                                         //Name of principal
              string pszPackage,                                           //Name of package
              int fCredentialUse,                                          //Flags indicating use
              IntPtr PAuthenticationID,                                    //pointer to the logon identifier
              IntPtr pAuthData,                                            //Package specific data
              int pGetKeyFn,                                               //Pointer to GetKey callback function
              IntPtr pvGetKeyArgument,                                     //Value to pass to GetKey function
              out CredHandle phCredential,                                 //(out) Cred Handle
              out ExpiryTimeStamp ptsExpiry);                              //(out) Lifetime

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int InitializeSecurityContext(
              ref CredHandle phCredential,                                 //Cred to base context
              IntPtr phContext,                                            //Existing context handle
              string pszTargetName,                                        //Name of target
              int fContextReq,                                             //Context requirements
              int Reserved1,                                               //Reserved
              int TargetDataRep,                                           //Data rep
              IntPtr pInput,                                               //Input buffers
              int Reserved2,                                               //Reserved
              out CtxtHandle phNewContext,                                 //(out) New context hanlde
              out SecBufferDesc pOutput,                                   //(out) output buffers
              out uint pfContextAttr,                                      //(out) context attributes
              out ExpiryTimeStamp ptsExpiry);                              //(out) life span)

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int InitializeSecurityContext(
              ref CredHandle phCredential,                                 //Cred to base context
              ref CtxtHandle phContext,                                    //Existing context handle
              string pszTargetName,                                        //Name of target
              int fContextReq,                                             //Context requirements
              int Reserved1,                                               //Reserved
              int TargetDataRep,                                           //Data representation
              ref SecBufferDesc SecBufferDesc,                             //Input buffer
              int Reserved2,                                               //Reserved
              out CtxtHandle phNewContext,                                 //(out) New context handle
              out SecBufferDesc pOutput,                                   //(out) Output buffers
              out uint pfContextAttr,                                      //(out) context attributes
              out ExpiryTimeStamp ptsExpiry);                              //(out) life span)

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int CompleteAuthToken(
              ref CtxtHandle phContext,                                    //Context to complete
              ref SecBufferDesc pInput);                                   //Token to complete

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int DeleteSecurityContext(ref CtxtHandle phContext);  //Context to delete

		[DllImport("secur32.dll", SetLastError = true)]
        extern static int FreeCredentialsHandle(ref CredHandle phCredential);

		//SecurityHandle
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		struct CredHandle
		{
			ulong LowPart;
			ulong HighPart;

			/// <summary>
			/// Both halves zero means no handle was acquired; the fields are cleared afterwards so
			/// a second Dispose does nothing.
			/// </summary>
			internal void Dispose()
			{
				if ((LowPart != 0) || (HighPart != 0))
				{
					int ret = ClientAuthentication.FreeCredentialsHandle(ref this);
					if (ret != 0)
					{
						Trace.WriteLine("Error: Failed to FreeCredentialsHandle");
					}
					LowPart = 0;
					HighPart = 0;
				}
			}
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		struct CtxtHandle
		{
			ulong LowPart;
			ulong HighPart;

			/// <summary>
			/// Same guard as CredHandle, so disposing a context that was never created or is
			/// already deleted is harmless.
			/// </summary>
			internal void Dispose()
			{
				if ((LowPart != 0) || (HighPart != 0))
				{
					int ret = ClientAuthentication.DeleteSecurityContext(ref this);
					if (ret != 0)
					{
						Trace.WriteLine("Error: Failed to DeleteSecurityContext");
					}
					LowPart = 0;
					HighPart = 0;
				}
			}
		}

		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		struct ExpiryTimeStamp
		{
			ulong LowPart;
			long HighPart;
		}

		internal struct SecBuffer : IDisposable
		{
			public int cbBuffer;                                            //Size of the buffer, in bytes
			public int BufferType;                                          //Type of the buffer 
			public IntPtr pvBuffer;                                         //pointer to buffer

			public SecBuffer(int bufferSize)
			{
				cbBuffer = bufferSize;
				// Buffer type 2 is used for both the output buffer and the token received from the
				// server.
				BufferType = 2;
				pvBuffer = Marshal.AllocHGlobal(bufferSize);
			}

			/// <summary>
			/// The bytes are copied into unmanaged memory, so the array may change after
			/// construction without affecting the buffer.
			/// </summary>
			public SecBuffer(byte[] secBufferBytes)
			{
				cbBuffer = secBufferBytes.Length;
				BufferType = 2;
				pvBuffer = Marshal.AllocHGlobal(cbBuffer);
				Marshal.Copy(secBufferBytes, 0, pvBuffer, cbBuffer);
			}
			public void Dispose()
			{
				if (pvBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pvBuffer);
					pvBuffer = IntPtr.Zero;
				}
			}
		}

		public struct SecBufferDesc : System.IDisposable
		{
			public int ulVersion;                                           //Version number
			public int cBuffers;                                            //Number of buffers
			public IntPtr pBuffers;                                         //Pointer to array of buffers

			public SecBufferDesc(int bufferSize)
			{
				ulVersion = 0;
				cBuffers = 1;
				SecBuffer secBufferTypeObj = new SecBuffer(bufferSize);
				// unmanaged allocation.
				pBuffers = Marshal.AllocHGlobal(Marshal.SizeOf(secBufferTypeObj));
				Marshal.StructureToPtr(secBufferTypeObj, pBuffers, false);
			}

			public SecBufferDesc(byte[] secBufferBytes)
			{
				ulVersion = 0;
				cBuffers = 1;
				SecBuffer secBufferTypeObj = new SecBuffer(secBufferBytes);
				pBuffers = Marshal.AllocHGlobal(Marshal.SizeOf(secBufferTypeObj));
				Marshal.StructureToPtr(secBufferTypeObj, pBuffers, false);
			}

			public void Dispose()
			{
				if (pBuffers != IntPtr.Zero)
				{
					// A single buffer is freed through SecBuffer.Dispose; for several buffers each
					// pvBuffer is read at offset 8 inside its entry, after the two int fields.
					if (cBuffers == 1)
					{
						((SecBuffer)Marshal.PtrToStructure(pBuffers, typeof(SecBuffer))).Dispose();
					}
					else
					{
						for (int index = 0; index < cBuffers; index++)
						{
							int offset = index * Marshal.SizeOf(typeof(SecBuffer));
							IntPtr bufferAddress = Marshal.ReadIntPtr(pBuffers, offset + Marshal.SizeOf(typeof(int)) + Marshal.SizeOf(typeof(int)));
							Marshal.FreeHGlobal(bufferAddress);
						}
					}
					Marshal.FreeHGlobal(pBuffers);
					pBuffers = IntPtr.Zero;
				}
			}

			// This method returns the byte array representation of the data in the buffers.
			public byte[] GetSecBufferByteArray()
			{
				byte[] Buffer = null;
				// Calling this after Dispose throws because pBuffers has been zeroed.
				if (pBuffers == IntPtr.Zero)
				{
					throw new InvalidOperationException("Object has already been disposed!!!");
				}

				// Single buffer.
				if (cBuffers == 1)
				{
					SecBuffer secBufferTypeObj = (SecBuffer)Marshal.PtrToStructure(pBuffers, typeof(SecBuffer));
					if (secBufferTypeObj.cbBuffer > 0)
					{
						Buffer = new byte[secBufferTypeObj.cbBuffer];
						Marshal.Copy(secBufferTypeObj.pvBuffer, Buffer, 0, secBufferTypeObj.cbBuffer);
					}
				}
				else
				{
					// Calculate the total bytes out and allocate the buffer.
					Int32 bytes = 0;
					// First pass sums every cbBuffer so the result array is sized once; for
					// example, buffers of 100 and 40 bytes give a 140-byte array.
					for (int index = 0; index < cBuffers; index++)
					{
						// Managed pointer.
						int offset = index * Marshal.SizeOf(typeof(SecBuffer));
						// Increment the reference to the next buffer in SecBuffer[].
						bytes += Marshal.ReadInt32(pBuffers, offset);
					}
					// all the pvBuffers added.
					Buffer = new byte[bytes];
					// Start at zero - read through all buffers.
					Int32 destinationIndex = 0;
					for (int index = 0; index < cBuffers; index++)
					{
						// Get offset.
						int offset = index * Marshal.SizeOf(typeof(SecBuffer));

						// Get size of the buffer.
						int bufferSize = Marshal.ReadInt32(pBuffers, offset);
						// Get pointer to buffer.
						IntPtr bufferAddress = Marshal.ReadIntPtr(pBuffers, offset + Marshal.SizeOf(typeof(int)) + Marshal.SizeOf(typeof(int)));
						// Copy all pvBuffers.
						Marshal.Copy(bufferAddress, Buffer, destinationIndex, bufferSize);
						// Each buffer is appended right after the previous one, so 100 and 40
						// bytes land at offsets 0 and 100.
						destinationIndex += bufferSize;
					}
				}
				return Buffer;
			} //end of GetSecBufferByteArray
		}//end of struct SecBufferDesc 

        #endregion

        /// <summary>
        /// The order of these members is relied on by the "IBDE" lookup in GenClientContext;
        /// reordering or inserting a member changes the phase letter sent to the server.
        /// </summary>
        private enum State
        {
            Idle,
            Busy,
            Done,
            Err
        }

        State m_State;
        State m_OtherState;

        string m_HostUser;
        string m_ServicePrincipalName;
        QvClient m_Sock;
        CredHandle m_hCred;
        CtxtHandle m_hCtxt;

		QvClient.AuthenticationProt m_Prot;

        public ClientAuthentication(QvClient socket, string hostuser, string servicePrincipalName, QvClient.AuthenticationProt prot)
        {
            m_Sock = socket;
            m_HostUser = hostuser;
            m_ServicePrincipalName = servicePrincipalName;
			m_Prot = prot;
        }

        internal void Init()
        {
            ExpiryTimeStamp ltime;
            int ret;
            // Negotiate and Kerberos use the enum member name as the package name and pass the host user
            // as principal; every other protocol value falls back to NTLM with the current user's
            // default credentials.
            if (m_Prot == QvClient.AuthenticationProt.Negotiate || m_Prot == QvClient.AuthenticationProt.Kerberos)
            {
                string packetName = m_Prot.ToString();
                Trace.WriteLine("AcquireCredentialsHandle(" + packetName + ")");
                ret = AcquireCredentialsHandle(
            m_HostUser, // pszPrincipal
							packetName, // pszPackage
							SECPKG_CRED_OUTBOUND, // fCredentialUse
							IntPtr.Zero, // pvLogonID
							IntPtr.Zero, // pvAuthData
							0, // pGetKeyFn
							IntPtr.Zero, // pvGetKeyArgument
							out m_hCred, // phCredential
							out ltime);
            }
            else
            {
                Trace.WriteLine("AcquireCredentialsHandle(NTLM)");
                ret = AcquireCredentialsHandle(
                    null, // pszPrincipal
                    "NTLM", // pszPackage
                    SECPKG_CRED_OUTBOUND, // fCredentialUse
                    IntPtr.Zero, // pvLogonID
                    IntPtr.Zero, // pvAuthData
                    0, // pGetKeyFn
                    IntPtr.Zero, // pvGetKeyArgument
                    out m_hCred, // phCredential
                    out ltime);
            }

            // On failure the server is told with an 'E' packet and no context is started, so
            // Done() reports true at once.
            if (ret != SEC_E_OK)
            {
                Trace.WriteLine("Error: AcquireCredentialsHandle");
                m_State = State.Err;
                SendPacket("E");
                return;
            }

            GenClientContext(null);
        }

        internal bool Done()
        {
            // An error on this side ends the exchange at once, while success needs both sides to
            // report Done, so a client that finishes first keeps waiting for the server's 'D'.
            return (m_State == State.Done && m_OtherState == State.Done) || m_State == State.Err;
        }

        internal bool Ok()
        {
            return m_State == State.Done && m_OtherState == State.Done;
        }

        internal void OnPacketArrived(char phase, byte[] buffer)
        {
            Trace.WriteLine("OnPacketArrived(" + phase + ")");

            switch (phase)
            {
                case 'E':
                    Trace.WriteLine("Error: Received error status from server during authentication");
                    // An error from the server marks both sides as failed, so Ok() is false and
                    // Done() is true.
                    m_OtherState = State.Err;
                    m_State = State.Err;
                    break;
                case 'D':
                    m_OtherState = State.Done;
                    break;
                case 'B':
                    m_OtherState = State.Busy;
                    break;
            }

            // Once both sides are Done, or either side reported an error, no further token is
            // generated, so an error packet from the server is never answered.
            if (Done())
                return;

            GenClientContext(buffer);
        }

        // Carries out the client side context and sends the resulting token
        // to the server together with the current phase.
        private void GenClientContext(byte[] buffer)
        {
            // A single output buffer of 12000 bytes is preallocated for the token;
            // InitializeSecurityContext then writes the actual token length back into it.
            SecBufferDesc outSBAlloc = new SecBufferDesc(12000);
            try
            {
                uint contextAttributes;
                ExpiryTimeStamp ltime;
                int ret;

                // The first call passes no existing context and no input token; every later call
                // while Busy continues the same context with the token just received from the
                // server.
                if (m_State != State.Busy)
                {
                    Trace.WriteLine("InitializeSecurityContext()");
                    ret = InitializeSecurityContext(
                            ref m_hCred, // phCredential
                            IntPtr.Zero, // phContext
                            m_ServicePrincipalName != null ? m_ServicePrincipalName : m_HostUser, // pszTargetName
							ISC_REQ_CONFIDENTIALITY, // fContextReq
                            0, // Reserved1
                            SECURITY_NATIVE_DREP, // TargetDataRep
							IntPtr.Zero, // pInput
                            0,           // Reserved2
                            out m_hCtxt, // phNewContext
                            out outSBAlloc, // pOutput
                            out contextAttributes,// pfContextAttr
                            out ltime);
                }
                else
                {
                    // If authentication is still busy, send back the buffer
                    SecBufferDesc inSB = new SecBufferDesc(buffer);
                    try
                    {
                        Trace.WriteLine("InitializeSecurityContext(busy)");
                        ret = InitializeSecurityContext(
                                ref m_hCred, // phCredential
                                ref m_hCtxt,  // phContext
                                m_HostUser, // pszTargetName
								ISC_REQ_CONFIDENTIALITY, // fContextReq
                                0, // Reserved1
								SECURITY_NATIVE_DREP, // TargetDataRep
                                ref inSB, // SecBufferDesc
                                0,           // Reserved2
                                out m_hCtxt, // phNewContext
                                out outSBAlloc, // pOutput
                                out contextAttributes,// pfContextAttr
                                out ltime);
                    }
                    finally
                    {
                        // The input descriptor is freed here whether or not the call succeeds; the
                        // output descriptor is freed in the outer finally.
                        inSB.Dispose();
                    }
                }

                // If the return value is either SEC_I_COMPLETE_AND_CONTINUE or 
                // SEC_I_COMPLETE_NEEDED the client must call CompleteAuthToken.
                // If the return value is SEC_E_OK, authentication completed successfully. 
                if (ret != SEC_I_COMPLETE_NEEDED &&
                    ret != SEC_I_CONTINUE_NEEDED &&
                    ret != SEC_I_COMPLETE_AND_CONTINUE &&
                    ret != SEC_E_OK)
                {
                    Trace.WriteLine("Error: Could not InitializeSecurityContext");
                    m_State = State.Err;
                    SendPacket("E");
                    return;
                }

                // CompleteAuthToken must run on the output token before it is sent; ret keeps the
                // context status, so SEC_I_COMPLETE_NEEDED ends up as Done below and
                // SEC_I_COMPLETE_AND_CONTINUE as Busy.
                if (SEC_I_COMPLETE_NEEDED == ret || SEC_I_COMPLETE_AND_CONTINUE == ret)
                {
                    Trace.WriteLine("CompleteAuthToken");
                    if (CompleteAuthToken(ref m_hCtxt, ref outSBAlloc) != SEC_E_OK)
                    {
                        Trace.WriteLine("Error: Could not CompleteAuthToken");
                        m_State = State.Err;
                        SendPacket("E");
                        return;
                    }
                }
                /* Per SDK: The client must send the output token to the server and wait for a return token. */
                if (SEC_I_CONTINUE_NEEDED == ret || SEC_I_COMPLETE_AND_CONTINUE == ret)
                {
                    m_State = State.Busy;
                }
                else
                {
                    m_State = State.Done;
                }
                // With one buffer this returns null when the token length is zero, and SendPacket
                // then sends the phase letter with no payload.
                byte[] resultBuffer = outSBAlloc.GetSecBufferByteArray();

                // The phase letter is picked by indexing "IBDE" with the State value, so the
                // letters must stay in the same order as Idle, Busy, Done, Err. Busy sends 'B' and
                // Done sends 'D'; Idle never reaches this line because every path above sets Busy,
                // Done or returns.
                SendPacket("IBDE".Substring((int)m_State, 1), resultBuffer);
            }
            finally
            {
                outSBAlloc.Dispose();
            }
        }

        private void SendPacket(String phase)
        {
            SendPacket(phase, null);
        }


        private void SendPacket(String phase, byte[] buffer)
        {
            m_Sock.SendMessageOnSocket(phase, buffer);
        }

        public void Dispose()
        {
            // The context is deleted before the credentials it was built from are freed.
            m_hCtxt.Dispose();
            m_hCred.Dispose();
        }
    }
}
