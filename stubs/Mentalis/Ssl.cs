/*
 * Stand-in for the SSL part of the Org.Mentalis.Security library, which no package registry
 * serves: a client socket that does TLS through System.Net.Security.SslStream and hands the
 * server's certificate to SecurityOptions.Verifier. Only the members the toolkit calls exist.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Org.Mentalis.Security.Certificates;

namespace Org.Mentalis.Security.Ssl
{
	public enum SecureProtocol
	{
		None,
		Tls1
	}

	public enum ConnectionEnd
	{
		Client,
		Server
	}

	public enum CredentialVerification
	{
		Auto,
		None
	}

	public enum SecurityFlags
	{
		Default
	}

	public enum SslAlgorithms
	{
		ALL,
		SECURE_CIPHERS
	}

	public class VerifyEventArgs
	{
		public bool Valid = true;
	}

	public delegate void CertVerifyEventHandler(SecureSocket socket, Certificate remote, CertificateChain chain, VerifyEventArgs e);

	public class SecurityOptions
	{
		public SecureProtocol Protocol;
		public Certificate Certificate;
		public ConnectionEnd Entity;
		public string CommonName;
		public CredentialVerification VerificationType;
		public CertVerifyEventHandler Verifier;
		public SecurityFlags Flags;
		public SslAlgorithms AllowedAlgorithms;

		public SecurityOptions(SecureProtocol protocol)
		{
			Protocol = protocol;
		}
	}

	public class SecureSocket
	{
		private Socket _socket;
		private SslStream _stream;
		private SecurityOptions _options;

		public SecureSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, SecurityOptions options)
		{
			_socket = new Socket(addressFamily, socketType, protocolType);
			_options = options;
		}

		public string CommonName
		{
			get { return _options.CommonName; }
		}

		public bool Connected
		{
			get { return _socket.Connected; }
		}

		/// <summary>
		/// Connects and runs the TLS handshake. The server's certificate goes to the Verifier;
		/// unless the options ask for no verification, a certificate with policy errors or one
		/// the Verifier marks invalid ends the handshake.
		/// </summary>
		public void Connect(EndPoint remoteEP)
		{
			_socket.Connect(remoteEP);
			_stream = new SslStream(new NetworkStream(_socket, false), false, OnRemoteCertificate);
			_stream.AuthenticateAsClient(_options.CommonName, null, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
		}

		private bool OnRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			VerifyEventArgs e = new VerifyEventArgs();
			if (_options.Verifier != null)
			{
				Certificate remote = new Certificate(certificate);
				_options.Verifier(this, remote, new CertificateChain(remote), e);
			}
			return _options.VerificationType == CredentialVerification.None || (e.Valid && errors == SslPolicyErrors.None);
		}

		public int Receive(byte[] buffer)
		{
			return Receive(buffer, 0, buffer.Length, SocketFlags.None);
		}

		public int Receive(byte[] buffer, int offset, int size, SocketFlags flags)
		{
			return _stream.Read(buffer, offset, size);
		}

		public int Send(byte[] buffer, int offset, int size, SocketFlags flags)
		{
			_stream.Write(buffer, offset, size);
			return size;
		}

		public void Shutdown(SocketShutdown how)
		{
			_stream.Close();
			_socket.Shutdown(how);
		}

		public void Close()
		{
			_socket.Close();
		}
	}
}
