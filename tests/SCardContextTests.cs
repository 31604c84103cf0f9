/*
 * Checks the lifecycle and queries of SCardContext. Each test creates a context and establishes it
 * with a scope. It then either calls Release directly or leaves cleanup to Dispose through using.
 * The expected reader and group lists come from the readers configured for the test run, so these
 * assertions change whenever that setup does.
 */
using Xunit;

namespace PCSC.Tests
{
    /// <summary>
    /// Tests of SCardContext through the winscard.dll stand-in, whose readers test.runsettings
    /// sets: Reader A in Group1, Reader B in Group2 and Reader C in SCard$DefaultReaders.
    /// </summary>
    public class SCardContextTests
    {
        [Fact]
        public void EstablishIsValidAndRelease()
        {
            SCardContext context = new SCardContext();
            context.Establish(SCardScope.System);
            Assert.True(context.IsValid());

            context.Release();
            Assert.False(context.IsValid());
        }

        [Fact]
        public void Cancel()
        {
            using (SCardContext context = new SCardContext())
            {
                context.Establish(SCardScope.User);
                context.Cancel();
            }
        }

        [Fact]
        public void ListReadersOfAllOneTwoOrNoGroup()
        {
            using (SCardContext context = new SCardContext())
            {
                context.Establish(SCardScope.User);
                Assert.Equal(new[] { "Reader A", "Reader B", "Reader C" }, context.ListReaders());
                // The null entry in the group array adds no readers: the result holds only
                // Group1's reader.
                Assert.Equal(new[] { "Reader A" }, context.ListReaders(new string[] { "Group1", null }));
                Assert.Equal(new[] { "Reader A", "Reader B" }, context.ListReaders(new string[] { "Group1", "Group2" }));
                // An unknown group gives an empty array rather than an exception.
                Assert.Empty(context.ListReaders(new string[] { "NoGroup" }));
            }
        }

        [Fact]
        public void ListReaderGroups()
        {
            using (SCardContext context = new SCardContext())
            {
                context.Establish(SCardScope.System);
                Assert.Equal(new[] { "Group1", "Group2", "SCard$DefaultReaders" }, context.ListReaderGroups());
            }
        }

        [Fact]
        public void FailedCallsThrowSCardException()
        {
            SCardContext context = new SCardContext();
            // 3 is expected to be rejected as a scope, so Establish must throw instead of leaving
            // a half-made context.
            Assert.Throws<SCardException>(() => context.Establish((SCardScope)3));
            // The failed Establish leaves the same instance usable for a later Establish.
            context.Establish(SCardScope.System);
            context.Release();
            // Once released, every call throws, a second Release included, so callers must not
            // release twice.
            Assert.Throws<SCardException>(() => context.Cancel());
            Assert.Throws<SCardException>(() => context.ListReaders());
            Assert.Throws<SCardException>(() => context.ListReaderGroups());
            Assert.Throws<SCardException>(() => context.Release());
        }
    }
}
