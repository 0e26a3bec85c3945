/*
 * Sends an RFC 3161 timestamp request over HTTP and returns the parsed, validated response, or the
 * exception that stopped it, as a tuple instead of throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace Sig.Crypto
{
    public class TsaClient
    {
        /// <summary>
        /// One shared SecureRandom supplies the request nonces.
        /// </summary>
        private static readonly Random random = new SecureRandom();

        private static async Task<byte[]> DoHttpComAsync(string requestUri, TimeStampRequest timeStampRequest)
        {
            var client = new HttpClient();
            var content = new ByteArrayContent(timeStampRequest.GetEncoded());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
            var response = await client.PostAsync(requestUri, content);
            // The body is read whatever the HTTP status; a body that is not a timestamp response
            // then fails in TimeStampResponse parsing and comes back as the exception.
            return await response.Content.ReadAsByteArrayAsync();
        }

        public static async Task<(TimeStampResponse, Exception)> RequestAsync(string requestUri, HashAlgorithmName hashAlgorithmName, byte[] digest)
        {
            // Built outside the try, so any exception while building the request reaches the
            // caller instead of being returned.
            var timeStampRequest = BuildTimeStampRequest(hashAlgorithmName, digest);
            try
            {
                var timeStampResponse = new TimeStampResponse(await DoHttpComAsync(requestUri, timeStampRequest));
                // Throws unless the response matches this request, for example in its nonce and
                // message imprint.
                timeStampResponse.Validate(timeStampRequest);
                return (timeStampResponse, null);
            }
            catch(Exception e)
            {
                return (null, e);
            }
            
        }

        private static TimeStampRequest BuildTimeStampRequest(HashAlgorithmName hashAlgorithmName, byte[] digest)
        {
            var hashOid = new DerObjectIdentifier(HashAlgorithmNameToOid.Convert(hashAlgorithmName));
            // A random 128-bit nonce in the range 0 to 2^128 - 1, checked again by Validate.
            var nonce = new Org.BouncyCastle.Math.BigInteger(128, random);
            var requestGenerator = new TimeStampRequestGenerator();
            // Asks the TSA to include its certificate in the token.
            requestGenerator.SetCertReq(true);
            return requestGenerator.Generate(hashOid, digest, nonce);
        }
    }
}
