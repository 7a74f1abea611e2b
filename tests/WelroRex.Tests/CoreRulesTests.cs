/*
 * Checks two core helpers. PasswordHelper is tested for hashing, verification and accepting
 * plain-text passwords with a rehash request. TemplateEngine is tested for rendering document
 * numbers from a template, a date and a sequence number.
 */
using System;
using WelroRex.Core.Helpers;
using WelroRex.Core.Numbering;
using Xunit;

namespace WelroRex.Tests
{
    public class PasswordHelperTests
    {
        [Fact]
        public void HashedPasswordVerifiesOnlyWithTheSamePassword()
        {
            var hash = PasswordHelper.HashPassword("Gizli.123");

            Assert.True(PasswordHelper.IsHashed(hash));
            // Two hashes of the same password differ yet both verify, so a hash is not a fixed
            // function of the password alone.
            Assert.NotEqual(hash, PasswordHelper.HashPassword("Gizli.123"));
            Assert.True(PasswordHelper.VerifyPassword("Gizli.123", hash));
            // Verification is case-sensitive, and a stored value that is not valid Base64 gives
            // false rather than an exception.
            Assert.False(PasswordHelper.VerifyPassword("gizli.123", hash));
            Assert.False(PasswordHelper.VerifyPassword("Gizli.123", "not base64!"));
        }

        [Fact]
        public void PlainTextPasswordIsAcceptedOnceAndAsksForRehash()
        {
            // A stored plain-text password still signs in and asks to be rehashed; a mismatch
            // neither passes nor asks.
            Assert.True(PasswordHelper.VerifyPasswordWithMigration("admin", "admin", out var needsRehash));
            Assert.True(needsRehash);

            Assert.False(PasswordHelper.VerifyPasswordWithMigration("Admin", "admin", out needsRehash));
            Assert.False(needsRehash);

            var hash = PasswordHelper.HashPassword("admin");
            Assert.True(PasswordHelper.VerifyPasswordWithMigration("admin", hash, out needsRehash));
            Assert.False(needsRehash);
            // Typing the stored hash itself as the password does not pass.
            Assert.False(PasswordHelper.VerifyPasswordWithMigration(hash, hash, out needsRehash));
        }
    }

    public class DocumentNumberTemplateTests
    {
        [Fact]
        public void TemplateFillsDatePartsAndPadsTheSequence()
        {
            var date = new DateTime(2026, 3, 7);

            // {SEQ:5} left-pads 42 with zeros to 00042.
            Assert.Equal("FTR-2026-03-07-00042", TemplateEngine.Render("FTR-{YYYY}-{MM}-{DD}-{SEQ:5}", date, 42));
            // A sequence longer than its width is kept whole, as 1234567 under {SEQ:3} shows; {YY}
            // gives the year's last two digits.
            Assert.Equal("S26/1234567", TemplateEngine.Render("S{YY}/{SEQ:3}", date, 1234567));
            Assert.Equal("X7", TemplateEngine.Render("X{SEQ:0}", date, 7));
            // A blank template is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => TemplateEngine.Render(" ", date, 1));
        }
    }
}
