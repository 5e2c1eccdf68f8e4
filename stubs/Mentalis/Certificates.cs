/*
 * Stand-in for the certificate part of the Org.Mentalis.Security library, which no package
 * registry serves: the members that the toolkit calls, over System.Security.Cryptography.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Org.Mentalis.Security.Certificates
{
	public enum AuthType
	{
		ClientAuth,
		ServerAuth
	}

	public class Certificate
	{
		private X509Certificate2 _certificate;

		public Certificate(X509Certificate certificate)
		{
			_certificate = new X509Certificate2(certificate);
		}

		internal X509Certificate2 X509
		{
			get { return _certificate; }
		}

		public string ToString(bool verbose)
		{
			return _certificate.ToString(verbose);
		}
	}

	public class CertificateChain
	{
		private Certificate _certificate;

		public CertificateChain(Certificate certificate)
		{
			_certificate = certificate;
		}

		/// <summary>
		/// Builds the chain of the certificate and checks that it was issued to commonName.
		/// </summary>
		public SslPolicyErrors VerifyChain(string commonName, AuthType type)
		{
			SslPolicyErrors errors = SslPolicyErrors.None;
			X509Chain chain = new X509Chain();
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			if (!chain.Build(_certificate.X509))
				errors |= SslPolicyErrors.RemoteCertificateChainErrors;
			if (commonName != _certificate.X509.GetNameInfo(X509NameType.DnsName, false))
				errors |= SslPolicyErrors.RemoteCertificateNameMismatch;
			return errors;
		}
	}
}
