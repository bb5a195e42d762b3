/*
 * Provides a console tool that keeps one set of keys in memory and uses them for AES-GCM
 * encryption of text and files, RSA-OAEP encryption, RSA-PSS signatures and a two-party chat over
 * TCP. Main creates a single AirCrypto instance and loops on a numbered menu, so keys made by one
 * choice serve later ones. The symmetric key feeds message, file and chat encryption, the own RSA
 * pair feeds export, decryption and signing, and an imported peer key feeds encryption for the
 * peer and verification. Most operations catch their exceptions, print them and return null or
 * false. Each chat side runs a receive loop beside a console input loop, both stopped by one
 * shared cancellation source, and each line on the wire is one Base64 AES-GCM payload.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AirCrypto
{
    /// <summary>
    /// Holds the key material as instance state, so a method only works after the matching generate
    /// or import call has filled its field; otherwise it prints a notice and returns null or false.
    /// </summary>
    public class AirCrypto
    {
        /// <summary>
        /// 32-byte AES key used by the symmetric message and file methods and by both chat loops;
        /// replaced, not extended, by each GenerateSymmetricKey call.
        /// </summary>
        private byte[] _symmetricKey;
        /// <summary>
        /// Own RSA pair including private parameters, used for asymmetric decryption and for both
        /// signing methods.
        /// </summary>
        private RSA _privateKey;
        /// <summary>
        /// Public-only copy of the own pair, kept apart so that ExportPublicKey can never emit
        /// private parameters.
        /// </summary>
        private RSA _publicKey;
        /// <summary>
        /// Key of the other party, set only by ImportPeerPublicKey and used to encrypt for that
        /// party and to verify its signatures.
        /// </summary>
        private RSA _peerPublicKey;

        // Generate symmetric key from password or random bytes
        public void GenerateSymmetricKey(string password = null)
        {
            // An empty string takes the random branch just like null, so an empty password never
            // produces a derived key.
            if (!string.IsNullOrEmpty(password))
            {
                // The salt is fixed in the code, so the same password gives the same key in every
                // run and every instance, and two peers can agree on a key by a shared password.
                using var kdf = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("AirCrypto-salt-1"), 100000, HashAlgorithmName.SHA256);
                // With 100000 SHA-256 iterations the derivation is deliberately slow, so this call
                // takes noticeably longer than the random branch.
                _symmetricKey = kdf.GetBytes(32); // AES-256 key
            }
            else
            {
                // No method in this class exports the symmetric key, so a random key can only
                // decrypt data made by this same instance during this run.
                _symmetricKey = RandomNumberGenerator.GetBytes(32);
            }
        }

        // Generate asymmetric keys
        public void GenerateAsymmetricKeys()
        {
            // Calling this again replaces the pair, after which a public key exported earlier no
            // longer matches and peers must import the new one.
            _privateKey = RSA.Create(2048);
            _publicKey = RSA.Create();
            // ExportParameters(false) leaves out the private parts, so this object can encrypt and
            // verify but not decrypt or sign.
            _publicKey.ImportParameters(_privateKey.ExportParameters(false));
        }

        // Encrypt message with symmetric key (AES-GCM)
        public string EncryptSymmetricMessage(string message)
        {
            // A missing key is reported and yields null instead of an exception; callers such as
            // the chat loops then simply send nothing.
            if (_symmetricKey == null)
            {
                Console.WriteLine("No symmetric key set. Generate one first.");
                return null;
            }

            // MaxSize for the tag is 16 bytes; DecryptSymmetricMessage must use the same size or
            // authentication fails.
            using var aesGcm = new AesGcm(_symmetricKey, AesGcm.TagByteSizes.MaxSize);
            // A fresh random 12-byte nonce per call means encrypting the same text twice gives
            // different output, and the nonce travels with the data.
            byte[] nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
            byte[] plainBytes = Encoding.UTF8.GetBytes(message);
            // GCM does not pad, so the ciphertext is exactly as long as the UTF-8 plaintext.
            byte[] cipherBytes = new byte[plainBytes.Length];
            byte[] tag = new byte[AesGcm.TagByteSizes.MaxSize];

            aesGcm.Encrypt(nonce, plainBytes, cipherBytes, tag);

            // Combine nonce + tag + cipherBytes
            byte[] combined = new byte[nonce.Length + tag.Length + cipherBytes.Length];
            Buffer.BlockCopy(nonce, 0, combined, 0, nonce.Length);
            Buffer.BlockCopy(tag, 0, combined, nonce.Length, tag.Length);
            Buffer.BlockCopy(cipherBytes, 0, combined, nonce.Length + tag.Length, cipherBytes.Length);

            // Base64 contains no line breaks, which is what lets the chat send each message as a
            // single line.
            return Convert.ToBase64String(combined);
        }

        // Decrypt message with symmetric key (AES-GCM)
        public string DecryptSymmetricMessage(string encryptedMessage)
        {
            if (_symmetricKey == null)
            {
                Console.WriteLine("No symmetric key set.");
                return null;
            }

            try
            {
                byte[] combined = Convert.FromBase64String(encryptedMessage);
                int nonceSize = AesGcm.NonceByteSizes.MaxSize;
                int tagSize = AesGcm.TagByteSizes.MaxSize;

                // Input shorter than 28 bytes makes these ranges throw, which the catch turns into
                // a printed failure and null.
                byte[] nonce = combined[..nonceSize];
                byte[] tag = combined[nonceSize..(nonceSize + tagSize)];
                // Exactly 28 bytes gives an empty ciphertext, which decrypts to an empty string
                // rather than failing.
                byte[] cipherBytes = combined[(nonceSize + tagSize)..];

                using var aesGcm = new AesGcm(_symmetricKey, AesGcm.TagByteSizes.MaxSize);
                byte[] plainBytes = new byte[cipherBytes.Length];
                // A wrong key or any altered byte in nonce, tag or ciphertext makes Decrypt throw,
                // so no unauthenticated plaintext is ever returned.
                aesGcm.Decrypt(nonce, cipherBytes, tag, plainBytes);

                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Decryption failed: {ex.Message}");
                return null;
            }
        }

        // Encrypt file with symmetric key (AES-GCM)
        public bool EncryptSymmetricFile(string inputFile, string outputFile)
        {
            if (_symmetricKey == null)
            {
                Console.WriteLine("No symmetric key set.");
                return false;
            }

            try
            {
                // The whole file is read into memory and encrypted in one call, so memory use
                // grows with file size.
                byte[] fileData = File.ReadAllBytes(inputFile);
                using var aesGcm = new AesGcm(_symmetricKey, AesGcm.TagByteSizes.MaxSize);
                byte[] nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
                byte[] cipherBytes = new byte[fileData.Length];
                byte[] tag = new byte[AesGcm.TagByteSizes.MaxSize];

                aesGcm.Encrypt(nonce, fileData, cipherBytes, tag);

                // FileMode.Create overwrites an existing output file; the stream is opened only
                // after encryption has succeeded.
                using var fs = new FileStream(outputFile, FileMode.Create);
                // Raw bytes in the same nonce, tag, ciphertext order as messages, without Base64,
                // which is the layout DecryptSymmetricFile slices.
                fs.Write(nonce);
                fs.Write(tag);
                fs.Write(cipherBytes);

                Console.WriteLine($"File encrypted: {outputFile}");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"File encryption failed: {ex.Message}");
                return false;
            }
        }

        // Decrypt file with symmetric key (AES-GCM)
        public bool DecryptSymmetricFile(string inputFile, string outputFile)
        {
            if (_symmetricKey == null)
            {
                Console.WriteLine("No symmetric key set.");
                return false;
            }

            try
            {
                byte[] fileData = File.ReadAllBytes(inputFile);
                int nonceSize = AesGcm.NonceByteSizes.MaxSize;
                int tagSize = AesGcm.TagByteSizes.MaxSize;

                byte[] nonce = fileData[..nonceSize];
                byte[] tag = fileData[nonceSize..(nonceSize + tagSize)];
                byte[] cipherBytes = fileData[(nonceSize + tagSize)..];

                using var aesGcm = new AesGcm(_symmetricKey, AesGcm.TagByteSizes.MaxSize);
                byte[] plainBytes = new byte[cipherBytes.Length];
                // Decrypt runs before any write, so a tag mismatch leaves the output file
                // untouched.
                aesGcm.Decrypt(nonce, cipherBytes, tag, plainBytes);

                // WriteAllBytes creates or overwrites the output with the recovered plaintext.
                File.WriteAllBytes(outputFile, plainBytes);
                Console.WriteLine($"File decrypted: {outputFile}");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"File decryption failed: {ex.Message}");
                return false;
            }
        }

        // Encrypt message with peer's public key (RSA)
        public string EncryptAsymmetricMessage(string message)
        {
            if (_peerPublicKey == null)
            {
                Console.WriteLine("No peer public key set.");
                return null;
            }

            try
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(message);
                // With a 2048-bit key, such as GenerateAsymmetricKeys makes, OAEP with SHA-256
                // fits at most 256 - 2*32 - 2 = 190 bytes of UTF-8 text; longer input throws and
                // returns null here.
                byte[] encrypted = _peerPublicKey.Encrypt(plainBytes, RSAEncryptionPadding.OaepSHA256);
                // The result is always the key's modulus length, 256 bytes for 2048 bits, which is
                // 344 Base64 characters.
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Asymmetric encryption failed: {ex.Message}");
                return null;
            }
        }

        // Decrypt message with private key (RSA)
        public string DecryptAsymmetricMessage(string encryptedMessage)
        {
            if (_privateKey == null)
            {
                Console.WriteLine("No private key set.");
                return null;
            }

            try
            {
                byte[] encBytes = Convert.FromBase64String(encryptedMessage);
                // The padding must be OaepSHA256 to match EncryptAsymmetricMessage; the sender
                // must have used the public key this instance exported.
                byte[] decrypted = _privateKey.Decrypt(encBytes, RSAEncryptionPadding.OaepSHA256);
                return Encoding.UTF8.GetString(decrypted);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Asymmetric decryption failed: {ex.Message}");
                return null;
            }
        }

        // Sign message with private key (RSA)
        public string SignMessage(string message)
        {
            if (_privateKey == null)
            {
                Console.WriteLine("No private key set.");
                return null;
            }

            try
            {
                byte[] msgBytes = Encoding.UTF8.GetBytes(message);
                // PSS uses a random salt, so signing the same text twice yields different
                // signatures that both verify.
                byte[] signature = _privateKey.SignData(msgBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
                return Convert.ToBase64String(signature);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Signing failed: {ex.Message}");
                return null;
            }
        }

        // Verify signature with peer's public key (RSA)
        public bool VerifySignature(string message, string signature)
        {
            if (_peerPublicKey == null)
            {
                Console.WriteLine("No peer public key set.");
                return false;
            }

            try
            {
                byte[] msgBytes = Encoding.UTF8.GetBytes(message);
                byte[] sigBytes = Convert.FromBase64String(signature);
                // A well-formed signature that does not match returns false without an exception;
                // malformed Base64 throws, is caught and also returns false, so callers cannot
                // tell the two apart.
                return _peerPublicKey.VerifyData(msgBytes, sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Verification failed: {ex.Message}");
                return false;
            }
        }

        // Sign file with private key (RSA)
        public string SignFile(string filePath)
        {
            if (_privateKey == null)
            {
                Console.WriteLine("No private key set.");
                return null;
            }

            try
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                // The signature covers the raw file bytes, so it also verifies with
                // VerifySignature against text whose UTF-8 bytes equal the file content.
                byte[] signature = _privateKey.SignData(fileData, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
                return Convert.ToBase64String(signature);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"File signing failed: {ex.Message}");
                return null;
            }
        }

        // Verify file signature with peer's public key (RSA)
        public bool VerifyFileSignature(string filePath, string signature)
        {
            if (_peerPublicKey == null)
            {
                Console.WriteLine("No peer public key set.");
                return false;
            }

            try
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                byte[] sigBytes = Convert.FromBase64String(signature);
                // Same SHA-256 and PSS settings as SignFile; any other hash or padding would make
                // every check fail.
                return _peerPublicKey.VerifyData(fileData, sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"File verification failed: {ex.Message}");
                return false;
            }
        }

        // Export public key in Base64 format
        public string ExportPublicKey()
        {
            if (_publicKey == null)
            {
                Console.WriteLine("No public key generated.");
                return null;
            }

            // ExportRSAPublicKey writes the PKCS#1 RSAPublicKey structure, the same format
            // ImportPeerPublicKey reads, and Base64 keeps it on one line for pasting into menu
            // option 4.
            return Convert.ToBase64String(_publicKey.ExportRSAPublicKey());
        }

        // Import peer's public key from Base64 format
        public bool ImportPeerPublicKey(string publicKeyBase64)
        {
            try
            {
                // Bad Base64 throws here, before any RSA object is created, and ends in the catch.
                byte[] publicKeyBytes = Convert.FromBase64String(publicKeyBase64);
                // The field is replaced only after the import succeeds. If the import fails, the
                // previous peer key (or none) stays.
                var peerPublicKey = RSA.Create();
                peerPublicKey.ImportRSAPublicKey(publicKeyBytes, out _);
                _peerPublicKey = peerPublicKey;
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to import public key: {ex.Message}");
                return false;
            }
        }

        // Start chat server
        public async Task ChatServerAsync(int port = 12345)
        {
            TcpListener listener;
            try
            {
                // Binding to Loopback accepts only connections from this machine, so the client
                // must connect to localhost or 127.0.0.1.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to start server: {ex.Message}");
                return;
            }
            Console.WriteLine($"Server listening on port {port}...");

            // Waits until one client connects; nothing cancels this wait. Only this one connection
            // is served before the listener stops.
            using var client = await listener.AcceptTcpClientAsync();
            Console.WriteLine($"Connected to {((IPEndPoint)client.Client.RemoteEndPoint).Address}");

            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.UTF8);
            using var writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };

            // Shared by the receive loop and the input loop so that either can end the whole
            // session.
            var cts = new CancellationTokenSource();

            async Task ReceiveMessagesAsync()
            {
                try
                {
                    while (!cts.Token.IsCancellationRequested)
                    {
                        // Cancellation ends this pending read as well, so quitting does not
                        // wait for the peer. The loop also ends when the peer closes the
                        // connection (null) or the stream throws.
                        string encryptedMsg = await reader.ReadLineAsync(cts.Token);
                        if (encryptedMsg == null) break;

                        // A line that fails to decrypt, for example because the peer uses another
                        // symmetric key, prints the failure and the loop goes on reading.
                        string msg = DecryptSymmetricMessage(encryptedMsg);
                        if (msg != null)
                            Console.WriteLine($"Peer: {msg}");
                    }
                }
                catch { }
                // Whatever ended the loop, the input loop leaves the chat at its next line.
                cts.Cancel();
            }

            // Started without awaiting, so incoming lines print while the input loop below is
            // blocked in Console.ReadLine.
            var receiveTask = ReceiveMessagesAsync();

            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    Console.Write("You: ");
                    // Incoming messages can print between the prompt and the typed text, because
                    // both loops write to the same console.
                    var input = Console.ReadLine();
                    // Matching is case-insensitive. A null input (end of console input) ends the
                    // chat like quit.
                    if (input == null || input.ToLower() == "quit" || cts.IsCancellationRequested) break;

                    // Empty input is still encrypted and sent as a 28-byte payload, and the peer
                    // prints it as an empty "Peer:" line.
                    var encrypted = EncryptSymmetricMessage(input);
                    if (encrypted != null)
                        await writer.WriteLineAsync(encrypted);
                }
            }
            finally
            {
                cts.Cancel();
                // Waits for the receive loop, whose pending read the cancellation above ends.
                await receiveTask;
                // Stops listening only after the session ends, so one server call handles exactly
                // one chat.
                listener.Stop();
            }
        }

        // Start chat client
        public async Task ChatClientAsync(string host = "localhost", int port = 12345)
        {
            // Disposed at the end of the method together with the stream, reader and writer
            // declared below.
            using var client = new TcpClient();
            try
            {
                // Any connect failure, including a refused connection or an out-of-range port, is
                // caught and the method returns without starting a chat.
                await client.ConnectAsync(host, port);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to connect: {ex.Message}");
                return;
            }
            Console.WriteLine("Connected to server");

            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.UTF8);
            using var writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };

            // Same role as in ChatServerAsync: cancelled by quit, end of console input, or the
            // receive loop ending.
            var cts = new CancellationTokenSource();

            async Task ReceiveMessagesAsync()
            {
                try
                {
                    while (!cts.Token.IsCancellationRequested)
                    {
                        // The loop ends on cancellation, on a null line when the server closes the
                        // connection, or when the stream throws.
                        string encryptedMsg = await reader.ReadLineAsync(cts.Token);
                        if (encryptedMsg == null) break;

                        // Decryption uses the same symmetric key field as sending, so both ends
                        // need the same password-derived key to read each other.
                        string msg = DecryptSymmetricMessage(encryptedMsg);
                        if (msg != null)
                            Console.WriteLine($"Peer: {msg}");
                    }
                }
                catch { }
                // Whatever ended the loop, the input loop leaves the chat at its next line.
                cts.Cancel();
            }

            // Runs beside the input loop below; the client has no listener to stop, so the finally
            // block only cancels and waits.
            var receiveTask = ReceiveMessagesAsync();

            try
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    Console.Write("You: ");
                    var input = Console.ReadLine();
                    // Same rules as in the server: case-insensitive quit, null console input, or a
                    // closed connection ends the loop.
                    if (input == null || input.ToLower() == "quit" || cts.IsCancellationRequested) break;

                    // With no symmetric key set this prints a notice and returns null, so nothing
                    // is sent and the chat goes on.
                    var encrypted = EncryptSymmetricMessage(input);
                    if (encrypted != null)
                        await writer.WriteLineAsync(encrypted);
                }
            }
            finally
            {
                cts.Cancel();
                // The cancellation above ends the pending read, so this wait is short, and the
                // stream is disposed after it.
                await receiveTask;
            }
        }
    }

    class Program
    {
        /// <summary>
        /// Menu choices depend on each other: option 1 is needed before 5 to 8, 15 and 16, option 2
        /// before 3, 10, 11 and 13, and option 4 before 9, 12 and 14.
        /// </summary>
        static async Task Main(string[] args)
        {
            // One instance lives for the whole session, so keys persist across menu choices until
            // they are generated or imported again.
            var crypto = new AirCrypto();

            while (true)
            {
                Console.WriteLine("\n=== AirCrypto Menu ===");
                Console.WriteLine("1. Generate Symmetric Key");
                Console.WriteLine("2. Generate Asymmetric Keys");
                Console.WriteLine("3. Export Public Key");
                Console.WriteLine("4. Import Peer Public Key");
                Console.WriteLine("5. Encrypt Symmetric Message");
                Console.WriteLine("6. Decrypt Symmetric Message");
                Console.WriteLine("7. Encrypt Symmetric File");
                Console.WriteLine("8. Decrypt Symmetric File");
                Console.WriteLine("9. Encrypt Asymmetric Message");
                Console.WriteLine("10. Decrypt Asymmetric Message");
                Console.WriteLine("11. Sign Message");
                Console.WriteLine("12. Verify Signature");
                Console.WriteLine("13. Sign File");
                Console.WriteLine("14. Verify File Signature");
                Console.WriteLine("15. Start Chat Server");
                Console.WriteLine("16. Start Chat Client");
                Console.WriteLine("0. Exit");
                Console.Write("Choose an option: ");

                // Input is compared as exact text, so " 1" or "01" falls to the default branch.
                var input = Console.ReadLine();
                switch (input)
                {
                    case "1":
                        Console.Write("Enter password (leave empty for random key): ");
                        var password = Console.ReadLine();
                        // Both an empty line and end of input become null, which selects a random
                        // key.
                        crypto.GenerateSymmetricKey(string.IsNullOrEmpty(password) ? null : password);
                        Console.WriteLine("Symmetric key generated.");
                        break;

                    case "2":
                        crypto.GenerateAsymmetricKeys();
                        Console.WriteLine("Asymmetric keys generated.");
                        break;

                    case "3":
                        var publicKey = crypto.ExportPublicKey();
                        if (publicKey != null)
                        {
                            Console.WriteLine("Public Key (share this with peer):");
                            Console.WriteLine(publicKey);
                        }
                        break;

                    case "4":
                        Console.Write("Enter peer's public key (Base64 format): ");
                        var peerKey = Console.ReadLine();
                        if (!string.IsNullOrEmpty(peerKey))
                        {
                            if (crypto.ImportPeerPublicKey(peerKey))
                                Console.WriteLine("Peer public key imported.");
                        }
                        break;

                    case "5":
                        Console.Write("Enter message to encrypt: ");
                        var msgToEncrypt = Console.ReadLine();
                        // Only null is rejected here, so an empty message is still encrypted into
                        // 28 bytes, 40 Base64 characters.
                        if (msgToEncrypt != null)
                        {
                            var encrypted = crypto.EncryptSymmetricMessage(msgToEncrypt);
                            if (encrypted != null)
                                Console.WriteLine("Encrypted: " + encrypted);
                        }
                        break;

                    case "6":
                        Console.Write("Enter encrypted message: ");
                        var encToDecrypt = Console.ReadLine();
                        if (!string.IsNullOrEmpty(encToDecrypt))
                        {
                            var decrypted = crypto.DecryptSymmetricMessage(encToDecrypt);
                            if (decrypted != null)
                                Console.WriteLine("Decrypted: " + decrypted);
                        }
                        break;

                    case "7":
                        Console.Write("Enter input file path: ");
                        var inputFile = Console.ReadLine();
                        Console.Write("Enter output file path: ");
                        var outputFile = Console.ReadLine();
                        if (!string.IsNullOrEmpty(inputFile) && !string.IsNullOrEmpty(outputFile))
                        {
                            // The returned bool is ignored because the method already prints
                            // success or failure.
                            crypto.EncryptSymmetricFile(inputFile, outputFile);
                        }
                        break;

                    case "8":
                        Console.Write("Enter input file path: ");
                        var encFile = Console.ReadLine();
                        Console.Write("Enter output file path: ");
                        var decFile = Console.ReadLine();
                        if (!string.IsNullOrEmpty(encFile) && !string.IsNullOrEmpty(decFile))
                        {
                            crypto.DecryptSymmetricFile(encFile, decFile);
                        }
                        break;

                    case "9":
                        Console.Write("Enter message to encrypt: ");
                        var msgForPeer = Console.ReadLine();
                        // Unlike option 5, an empty message is skipped here before any RSA call.
                        if (!string.IsNullOrEmpty(msgForPeer))
                        {
                            var encryptedForPeer = crypto.EncryptAsymmetricMessage(msgForPeer);
                            if (encryptedForPeer != null)
                                Console.WriteLine("Encrypted: " + encryptedForPeer);
                        }
                        break;

                    case "10":
                        Console.Write("Enter encrypted message: ");
                        var encPeerMsg = Console.ReadLine();
                        if (!string.IsNullOrEmpty(encPeerMsg))
                        {
                            var decryptedFromPeer = crypto.DecryptAsymmetricMessage(encPeerMsg);
                            if (decryptedFromPeer != null)
                                Console.WriteLine("Decrypted: " + decryptedFromPeer);
                        }
                        break;

                    case "11":
                        Console.Write("Enter message to sign: ");
                        var msgToSign = Console.ReadLine();
                        if (!string.IsNullOrEmpty(msgToSign))
                        {
                            var msgSignature = crypto.SignMessage(msgToSign);
                            if (msgSignature != null)
                                Console.WriteLine("Signature: " + msgSignature);
                        }
                        break;

                    case "12":
                        Console.Write("Enter message: ");
                        var msgToVerify = Console.ReadLine();
                        Console.Write("Enter signature: ");
                        var signature = Console.ReadLine();
                        if (!string.IsNullOrEmpty(msgToVerify) && !string.IsNullOrEmpty(signature))
                        {
                            bool isValid = crypto.VerifySignature(msgToVerify, signature);
                            // False covers both a non-matching signature and a failed check such
                            // as a missing peer key or malformed Base64.
                            Console.WriteLine(isValid ? "Signature verified." : "Signature invalid.");
                        }
                        break;

                    case "13":
                        Console.Write("Enter file path to sign: ");
                        var fileToSign = Console.ReadLine();
                        if (!string.IsNullOrEmpty(fileToSign))
                        {
                            var newFileSignature = crypto.SignFile(fileToSign);
                            if (newFileSignature != null)
                                Console.WriteLine("Signature: " + newFileSignature);
                        }
                        break;

                    case "14":
                        Console.Write("Enter file path: ");
                        var fileToVerify = Console.ReadLine();
                        Console.Write("Enter signature: ");
                        var fileSignature = Console.ReadLine();
                        if (!string.IsNullOrEmpty(fileToVerify) && !string.IsNullOrEmpty(fileSignature))
                        {
                            bool isFileValid = crypto.VerifyFileSignature(fileToVerify, fileSignature);
                            Console.WriteLine(isFileValid ? "Signature verified." : "Signature invalid.");
                        }
                        break;

                    case "15":
                        Console.Write("Enter port (default 12345): ");
                        var portStr = Console.ReadLine();
                        int port = 12345;
                        // Short-circuit keeps 12345 for empty input; a number out of the port
                        // range parses here and is rejected later by ChatServerAsync, which prints
                        // the error.
                        if (!string.IsNullOrEmpty(portStr) && !int.TryParse(portStr, out port))
                        {
                            Console.WriteLine("Invalid port.");
                            break;
                        }
                        // Awaited, so the menu does not return until the chat session has ended.
                        await crypto.ChatServerAsync(port);
                        break;

                    case "16":
                        Console.Write("Enter host (default localhost): ");
                        var host = Console.ReadLine();
                        host = string.IsNullOrEmpty(host) ? "localhost" : host;
                        Console.Write("Enter port (default 12345): ");
                        // Switch sections share one scope, so portStr and port from option 15 are
                        // reused here and reassigned before use.
                        portStr = Console.ReadLine();
                        port = 12345;
                        if (!string.IsNullOrEmpty(portStr) && !int.TryParse(portStr, out port))
                        {
                            Console.WriteLine("Invalid port.");
                            break;
                        }
                        // An unreachable host or out-of-range port is reported inside
                        // ChatClientAsync and the menu is shown again.
                        await crypto.ChatClientAsync(host, port);
                        break;

                    case "0":
                    // Console.ReadLine returns null at end of input, which ends the program like
                    // option 0.
                    case null:
                        return;

                    default:
                        Console.WriteLine("Invalid choice.");
                        break;
                }
            }
        }
    }
}
