/*
 * Checks three helpers: Convert's little-endian reads at a byte offset, Convert's MessagePack
 * props decoding and merging, and Crypto's salted encrypt and decrypt.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using MsgPack;
using Playground;
using Xunit;
using Convert = Playground.Utils.Convert;

namespace Game.Tests
{
	public class SdkUtilsTests
	{
		[Fact]
		public void NumbersAreReadLittleEndian()
		{
			// Offset 1 holds 0x34 then 0x12, read as 0x1234; offset 3 holds 1, six zeros and 0x80,
			// which is 0x8000000000000001, or long.MinValue + 1.
			byte[] data = { 9, 0x34, 0x12, 1, 0, 0, 0, 0, 0, 0, 0x80 };
			Assert.Equal(0x1234, Convert.ToUInt16(data, 1));
			Assert.Equal(long.MinValue + 1, Convert.ToLong(data, 3));
		}

		[Fact]
		public void PropsDecodeToHybridDictionariesAndUpdatesMergeWithNilRemoving()
		{
			var team = new MessagePackObjectDictionary { { "links", new MessagePackObject(new List<MessagePackObject> { 1, 2 }) } };
			var props = new MessagePackObjectDictionary {
				{ "level", 3 }, { "stadium_bt", 5000000000L }, { "name", "x" }, { "team", new MessagePackObject(team) } };
			HybridDictionary current = Convert.ToProps(Packing.Pack(new MessagePackObject(props)));

			Assert.Equal(3, current["level"]);
			Assert.Equal(5000000000L, current["stadium_bt"]);
			Assert.Equal(new List<object> { 1, 2 }, ((HybridDictionary)current["team"])["links"]);

			var update = new MessagePackObjectDictionary { { "level", 4 }, { "name", MessagePackObject.Nil } };
			// In the merge, a key in the update replaces its value, a Nil value removes the key,
			// and keys absent from the update are kept.
			current = Convert.ProcessPropsMap(current, Convert.ToProps(Packing.Pack(new MessagePackObject(update))));
			Assert.Equal(4, current["level"]);
			Assert.False(current.Contains("name"));
			Assert.Equal(5000000000L, current["stadium_bt"]);
		}

		[Fact]
		public void CryptoRoundTripsOnlyWithTheSameSalts()
		{
			string a = Crypto.SaltGen(64), b = Crypto.SaltGen(64);
			Assert.Equal(64, a.Length);
			string cipher = Crypto.Encrypt("GuestUser-2017", b, a);
			Assert.NotEqual("GuestUser-2017", cipher);
			Assert.Equal("GuestUser-2017", Crypto.Decrypt(cipher, b, a));
			string wrong = null;
			// With the salts swapped, either a CryptographicException or a different string
			// passes; only the plaintext fails.
			try { wrong = Crypto.Decrypt(cipher, a, b); } catch (System.Security.Cryptography.CryptographicException) { }
			Assert.NotEqual("GuestUser-2017", wrong);
		}
	}
}
