/*
 * Tests AirCrypto from outside through its public calls: symmetric text and file encryption with a
 * key from a password or a random key, public-key encryption to an imported peer key, and signing
 * with verification. Each test builds fresh instances, so only a key generated or imported in that
 * test is present. File tests work in a temporary directory that belongs to the test instance.
 * Failure is expected as null or false, never as an exception.
 */
using System;
using System.IO;
using Xunit;

namespace AirCrypto.Tests
{
    public class AirCryptoTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own directory,
        /// and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("aircrypto-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Returns a new instance whose symmetric key comes from the password. With null it gets a
        /// random key instead, as the test at 46 relies on.
        /// </summary>
        private static AirCrypto WithPassword(string password)
        {
            var crypto = new AirCrypto();
            crypto.GenerateSymmetricKey(password);
            return crypto;
        }

        // Jobs 2, 3 and 4 as two users do them: the sender imports the owner's exported public key.
        private static (AirCrypto owner, AirCrypto sender) ExchangeKeys()
        {
            var owner = new AirCrypto();
            owner.GenerateAsymmetricKeys();
            var sender = new AirCrypto();
            // The sender gets its own key pair as well, so its private key differs from the
            // owner's when it tries to decrypt at 94.
            sender.GenerateAsymmetricKeys();
            sender.ImportPeerPublicKey(owner.ExportPublicKey());
            return (owner, sender);
        }

        [Fact]
        public void PasswordKeyIsTheSameInEveryInstanceAndRandomKeyIsNot()
        {
            // Encrypting and decrypting in separate instances proves that the same password gives
            // the same key each time.
            var encrypted = WithPassword("correct horse").EncryptSymmetricMessage("across runs");
            Assert.Equal("across runs", WithPassword("correct horse").DecryptSymmetricMessage(encrypted));
            // A wrong password makes decryption return null rather than throw.
            Assert.Null(WithPassword("other horse").DecryptSymmetricMessage(encrypted));

            var random = WithPassword(null);
            encrypted = random.EncryptSymmetricMessage("random");
            Assert.Equal("random", random.DecryptSymmetricMessage(encrypted));
            // A second null-password instance draws another random key, so it cannot open the
            // first one's message.
            Assert.Null(WithPassword(null).DecryptSymmetricMessage(encrypted));
        }

        [Fact]
        public void AlteredOrShortMessageDoesNotDecrypt()
        {
            var crypto = WithPassword("pw");
            var combined = Convert.FromBase64String(crypto.EncryptSymmetricMessage("hello"));
            // Flips the lowest bit of the last byte of the decoded payload. Decryption must notice
            // this change at the end.
            combined[^1] ^= 1;
            Assert.Null(crypto.DecryptSymmetricMessage(Convert.ToBase64String(combined)));
            // A Base64 buffer of 27 zero bytes must also come back null.
            Assert.Null(crypto.DecryptSymmetricMessage(Convert.ToBase64String(new byte[27])));
        }

        [Fact]
        public void FileEncryptedInOneInstanceDecryptsInAnotherWithTheSamePassword()
        {
            var plain = WriteFile("plain.txt", "file body");
            var encrypted = Path.Combine(_dir, "plain.enc");
            var decrypted = Path.Combine(_dir, "plain.out");
            Assert.True(WithPassword("pw").EncryptSymmetricFile(plain, encrypted));
            // The file is decrypted by a separate instance that has the same password.
            Assert.True(WithPassword("pw").DecryptSymmetricFile(encrypted, decrypted));
            Assert.Equal("file body", File.ReadAllText(decrypted));
        }

        [Fact]
        public void AlteredOrShortFileDoesNotDecryptAndWritesNothing()
        {
            var crypto = WithPassword("pw");
            var encrypted = Path.Combine(_dir, "plain.enc");
            var decrypted = Path.Combine(_dir, "plain.out");
            crypto.EncryptSymmetricFile(WriteFile("plain.txt", "file body"), encrypted);
            var bytes = File.ReadAllBytes(encrypted);
            bytes[^1] ^= 1;
            File.WriteAllBytes(encrypted, bytes);
            Assert.False(crypto.DecryptSymmetricFile(encrypted, decrypted));
            // A plain text file passed as ciphertext must be refused too.
            Assert.False(crypto.DecryptSymmetricFile(WriteFile("short.enc", "too short"), decrypted));
            // Neither failed decryption may leave an output file behind.
            Assert.False(File.Exists(decrypted));
        }

        [Fact]
        public void MessageForThePeerDecryptsOnlyWithThePeersPrivateKey()
        {
            var (owner, sender) = ExchangeKeys();
            var encrypted = sender.EncryptAsymmetricMessage("for the owner");
            Assert.Equal("for the owner", owner.DecryptAsymmetricMessage(encrypted));
            // The message was encrypted for the owner's public key, so the sender's own private
            // key cannot open it.
            Assert.Null(sender.DecryptAsymmetricMessage(encrypted));
        }

        [Fact]
        public void FailedImportKeepsThePeerKeyAsItWas()
        {
            var none = new AirCrypto();
            // This Base64 text is not accepted as a key, so the instance still has no peer key and
            // encryption returns null.
            none.ImportPeerPublicKey("aGVsbG8=");
            Assert.Null(none.EncryptAsymmetricMessage("to nobody"));

            var (owner, sender) = ExchangeKeys();
            sender.ImportPeerPublicKey("aGVsbG8=");
            // After the rejected import, the sender still encrypts to the owner's key imported
            // earlier.
            Assert.Equal("still here", owner.DecryptAsymmetricMessage(sender.EncryptAsymmetricMessage("still here")));
        }

        [Fact]
        public void SignedMessageVerifiesWithTheSignersPublicKeyOnlyUnaltered()
        {
            var (signer, verifier) = ExchangeKeys();
            var signature = signer.SignMessage("signed text");
            Assert.True(verifier.VerifySignature("signed text", signature));
            // Changing one character of the message breaks the signature.
            Assert.False(verifier.VerifySignature("signed text!", signature));
            // A signature that is not Base64 gives false instead of throwing.
            Assert.False(verifier.VerifySignature("signed text", "not base64"));
        }

        [Fact]
        public void SignedFileVerifiesWithTheSignersPublicKeyOnlyUnaltered()
        {
            var (signer, verifier) = ExchangeKeys();
            var path = WriteFile("signed.txt", "signed file");
            var signature = signer.SignFile(path);
            Assert.True(verifier.VerifyFileSignature(path, signature));
            // Appending one character to the file must make the same signature fail.
            File.AppendAllText(path, "!");
            Assert.False(verifier.VerifyFileSignature(path, signature));
        }

        [Fact]
        public void EveryJobRefusesWithoutItsKey()
        {
            // This instance has never generated or imported a key, so each call below must refuse.
            var crypto = new AirCrypto();
            var path = WriteFile("any.txt", "any");
            Assert.Null(crypto.EncryptSymmetricMessage("x"));
            Assert.Null(crypto.DecryptSymmetricMessage("x"));
            Assert.False(crypto.EncryptSymmetricFile(path, path + ".enc"));
            Assert.False(crypto.DecryptSymmetricFile(path, path + ".out"));
            Assert.Null(crypto.ExportPublicKey());
            Assert.Null(crypto.EncryptAsymmetricMessage("x"));
            Assert.Null(crypto.DecryptAsymmetricMessage("x"));
            Assert.Null(crypto.SignMessage("x"));
            Assert.Null(crypto.SignFile(path));
            // Here the signature is well-formed Base64, unlike the one at 116.
            Assert.False(crypto.VerifySignature("x", "eA=="));
            Assert.False(crypto.VerifyFileSignature(path, "eA=="));
        }
    }
}
