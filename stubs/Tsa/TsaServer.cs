// Tsa: a stand-in for an RFC 3161 time-stamp authority, written for this project's tests of
// Sig.Crypto's TimeStamper and TsaClient. It is no real authority: at start it makes an RSA key and
// a self-signed certificate with the critical extended key usage id-kp-timeStamping, and it signs a
// time-stamp token (SHA-256, BouncyCastle's TimeStampTokenGenerator) for every request it is posted.
// It listens on http://127.0.0.1:PORT/ (any path; the request body is a DER TimeStampReq, the answer
// an application/timestamp-reply) and runs until it is killed.
// Start:  mono stubs/Tsa/bin/Debug/net48/Tsa.exe 8318      (the port; 8318 when left out)
// Tests may also call TsaServer.Start(port) in their own process and Close() the listener it returns.
using System.Net;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace Sig.Stubs
{
    public static class TsaServer
    {
        public static void Main(string[] args)
        {
            var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 8318);
            Console.WriteLine($"Tsa listening on {listener.Prefixes.First()}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var generator = new TimeStampResponseGenerator(MakeTokenGenerator(), TspAlgorithms.Allowed);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() => Serve(listener, generator)) { IsBackground = true }.Start();
            return listener;
        }

        private static TimeStampTokenGenerator MakeTokenGenerator()
        {
            var random = new SecureRandom();
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(random, 2048));
            var keys = keyPairGenerator.GenerateKeyPair();
            var name = new X509Name("CN=Security test TSA (stand-in)");
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.One);
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(keys.Public);
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            var certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));
            // The TSA policy is anyPolicy (2.5.29.32.0): this stand-in states none of its own.
            var tokenGenerator = new TimeStampTokenGenerator(keys.Private, certificate, TspAlgorithms.Sha256, "2.5.29.32.0");
            tokenGenerator.SetCertificates(CollectionUtilities.CreateStore(new[] { certificate }));
            return tokenGenerator;
        }

        private static void Serve(HttpListener listener, TimeStampResponseGenerator generator)
        {
            var serial = BigInteger.Zero;
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; } // the listener was closed
                try
                {
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    serial = serial.Add(BigInteger.One);
                    var reply = generator.Generate(new TimeStampRequest(body.ToArray()), serial, DateTime.UtcNow).GetEncoded();
                    context.Response.ContentType = "application/timestamp-reply";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine($"Tsa: {exception.Message}");
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }
    }
}
