using System;
using System.Net;
using Org.Mentalis.Security.Ssl;
using System.Net.Sockets;
using System.IO;

using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPProxy;

namespace Com.HP.App.HPToolkit.HPStreams
{
	/// <summary>
	/// Stream over a secure socket connection to port 443 of a device.
	/// </summary>
	public class IPSecureSocketStreams : HPStream
	{
        private SecureSocket m_secureSocket;

		public IPSecureSocketStreams(string address, int timeout) : base(address)
		{
			try
			{
                SecurityOptions options = GetSecurityOptions(address);

                SecureSocket ss = new SecureSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, options);
				ss.Connect(new IPEndPoint(IPAddress.Parse(address), 443));

				if (ss.Connected)
				{
					m_secureSocket = ss;
				}
				else
                {
 					throw new Exception( "Could not connect." );
                }
			}
			catch (Exception e)
			{
				throw new ConnectionException("IPSecureSocketStreams constructor: " + address +
					", could not create secure socket connection: " + e.Message);
			}
		}

        private SecurityOptions GetSecurityOptions(String hostAddr)
        {
            SecurityOptions options = new SecurityOptions(SecureProtocol.Tls1);
            // A value of null to the certificate field makes this socket be considered an anomynous client.
            options.Certificate = null;
            // Set to client
            options.Entity = ConnectionEnd.Client;
            options.CommonName = hostAddr;
            // The server certificate chain and its name are verified (no CRL check)
            options.VerificationType = CredentialVerification.Auto;
            // Add a event handler for Verify method
            options.Verifier = new CertVerifyEventHandler(OnVerify);
            // No special flags for server certificate
            options.Flags = SecurityFlags.Default;
            // Allow only secure cipher suites
            options.AllowedAlgorithms = SslAlgorithms.SECURE_CIPHERS;

            return options;
        }

        /// <summary>
        /// This method is called by the Org.Mentalis.Security.Ssl callback that returns information about
        /// cert verification of the remote server by the client.
        /// </summary>
        /// <param name="socket">The SecureSocket that the server verification is occurring on.</param>
        /// <param name="remote">Remote server's certificate.</param>
        /// <param name="chain">Chain of cert's verified by Root Cert Authority</param>
        /// <param name="e">VerifyEventArgs for info on how verification went...</param>
        protected void OnVerify(SecureSocket socket, Org.Mentalis.Security.Certificates.Certificate remote,
            Org.Mentalis.Security.Certificates.CertificateChain chain, VerifyEventArgs e)
        {
            Org.Mentalis.Security.Certificates.CertificateChain tmpChain = new Org.Mentalis.Security.Certificates.CertificateChain(remote);

            DebugOutput.WriteLine("\r\nServer Certificate:\r\n-------------------", DebugConstants.CONNECTION_DATA);
            DebugOutput.WriteLine(remote.ToString(true), DebugConstants.CONNECTION_DATA);

            DebugOutput.Write("\r\nServer Certificate Verification:\r\n--------------------------------\r\n    -> ", DebugConstants.CONNECTION_DATA);
            DebugOutput.WriteLine(tmpChain.VerifyChain(socket.CommonName, Org.Mentalis.Security.Certificates.AuthType.ClientAuth).ToString() + "\r\n", DebugConstants.CONNECTION_DATA);
        }

		override public void Close()
		{
            try
            {
                if (m_secureSocket.Connected)
                {
                    m_secureSocket.Shutdown( SocketShutdown.Both );
                    m_secureSocket.Close();
                }
            }
            catch (Exception e)
            {
                throw new ConnectionException("IPSecureSocketStreams.Close(): " + m_address + 
                    ", Could not close connection: " + e.Message);
            }
			base.Close();
		}

    #region Stream Variables

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return 0; }
        }

        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

    #endregion
        
    #region Stream IO

        public override int Read()
        {
            int returnCnt = -1;

            byte[] oneByte = new byte[ 1 ];

            // Call the other read function with a buff 
            returnCnt = this.Read( oneByte );

            if (returnCnt > 0)
            {
                returnCnt = oneByte[ 0 ];
            }
            else
            {
                returnCnt = -1;
            }
            return returnCnt;
        }
        
        /// <exception cref="ConnectionException">Trouble reading from socket.</exception>
        public override int Read(byte[] buffer)
        {
            int bytesRead = 0;
            try
            {
                bytesRead = m_secureSocket.Receive(buffer);
            }
            catch (Exception e)
            {
                throw new ConnectionException("IPSecureSocketStreams.Read(): " + m_address + ", Could not read from socket: " + e.Message);
            }
            return bytesRead;
        }

        /// <exception cref="ConnectionException">Trouble reading from socket.</exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;

            try
            {
                bytesRead = m_secureSocket.Receive(buffer, offset, count, SocketFlags.None);
            }
            catch (Exception e)
            {
                throw new ConnectionException("IPSecureSocketStreams.Read(): " + m_address + ", Could not read from socket: " + e.Message);
            }
            return bytesRead;
        }

        /// <exception cref="ConnectionException">Trouble writing to socket.</exception>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_secureSocket.Connected)
            {
                try
                {
                    int writeCnt = m_secureSocket.Send(buffer, offset, count, SocketFlags.None);

                    while (writeCnt < count)
                    {
                        writeCnt += m_secureSocket.Send( buffer, offset + writeCnt, (count-writeCnt), SocketFlags.None);
                    }
                }
                catch (Exception e)
                {
                    throw new ConnectionException("IPSecureSocketStreams.Write(): " + m_address + ", Could not write to socket: " + e.Message);
                }
            }
        }

        public override void Flush()
        {
        }

    #endregion
        
    #region Seeking

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

    #endregion

    }
}
