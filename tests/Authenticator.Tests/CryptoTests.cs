/*
 * Tests the code-making parts: PinGrid.GetGridArray gives size by size cells with each digit below
 * the size equally often, the same grid for the same profile and text but another for another seed
 * or text, and Crypto.GetSeed depends on both the remote seed and the hardware id.
 * GenerateCodeString is a repeatable run of 40 or more digits.
 */
using System.Linq;
using Authenticator.Models;
using Xunit;

namespace Authenticator.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// The hardware id is fixed, so profiles differ only by seed and size; the size is set
        /// after SetDefaults so the default does not replace it.
        /// </summary>
        static Profile NewProfile(int size, string seed = "ABCDE12345")
        {
            var profile = new Profile { RemoteSeed = seed, HardwareId = "DEVICE0001" };
            profile.SetDefaults();
            profile.PinGridMatrixSize = size;
            return profile;
        }

        [Theory]
        [InlineData(6)]
        [InlineData(8)]
        public void GridArray_HoldsEachDigitBelowTheSizeExactlySizeTimes(int size)
        {
            var grid = new PinGrid().GetGridArray(NewProfile(size), "");

            Assert.Equal(size * size, grid.Length);
            // For size 6 the 36 cells hold each of 0 to 5 exactly six times.
            Assert.All(Enumerable.Range(0, size), digit => Assert.Equal(size, grid.Count(value => value == digit.ToString())));
        }

        [Fact]
        public void GridArray_ChangesWithTheSeedTheTimeStepAndTheTransactionText()
        {
            var grid = new PinGrid();
            var crypto = new Crypto();
            var seed = crypto.GetSeed(NewProfile(6));

            Assert.Equal(grid.GetGridArray(NewProfile(6), ""), grid.GetGridArray(NewProfile(6), ""));
            Assert.NotEqual(grid.GetGridArray(NewProfile(6), ""), grid.GetGridArray(NewProfile(6, "OTHERSEED1"), ""));
            // Spaces around the transaction text give the same grid as the bare text.
            Assert.NotEqual(grid.GetGridArray(NewProfile(6), ""), grid.GetGridArray(NewProfile(6), "100 EUR"));
            Assert.Equal(grid.GetGridArray(NewProfile(6), "100 EUR"), grid.GetGridArray(NewProfile(6), " 100 EUR "));
            Assert.NotEqual(crypto.GenerateCodeString(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1 }, seed),
                crypto.GenerateCodeString(new byte[] { 0, 0, 0, 0, 0, 0, 0, 2 }, seed));
        }

        [Fact]
        public void Seed_DependsOnTheRemoteSeedAndTheDeviceIdAndCodesOnTheirInputsAlone()
        {
            var crypto = new Crypto();
            var profile = NewProfile(6);
            var message = crypto.GetMessage();
            var seed = crypto.GetSeed(profile);

            Assert.Equal(seed, crypto.GetSeed(NewProfile(6)));
            Assert.NotEqual(seed, crypto.GetSeed(new Profile { RemoteSeed = profile.RemoteSeed, HardwareId = "DEVICE0002" }));
            Assert.Equal(crypto.GenerateCodeString(message, seed), new Crypto().GenerateCodeString(message, seed));
            Assert.Matches("^[0-9]{40,}$", crypto.GenerateCodeString(message, seed));
            Assert.NotEqual(crypto.GetTransactionSeed(seed, new byte[] { 1 }), crypto.GetTransactionSeed(seed, new byte[] { 2 }));
            // PinPass's message for the time step must equal the hex text of Crypto.GetMessage's
            // bytes.
            Assert.Equal(new PinPass().GetMessage(Crypto.TimeStep), System.Convert.ToHexString(message));
            Assert.NotEqual(Crypto.GenerateSecureHardwareId(), Crypto.GenerateSecureHardwareId());
        }
    }
}
