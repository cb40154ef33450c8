/*
 * Checks the licence logic. A protected email and this machine's domain must survive a Config save
 * and load, and they grant an individual licence only while the stored domain matches. Unreadable
 * protected text must unprotect to empty text. Server answers must become OhVersion values, and a
 * licence line with a wrong key must throw.
 */
using System;
using Xunit;

namespace ZalreVo.Tests
{
	public class LicenceTests
	{
		// Config stores in the registry of the running (test) program; Mono keeps it in a file.
		[Fact]
		public void ConfigKeepsProtectedEmailAndDomain()
		{
			Config saved = new Config();
			saved.Email = StringHandler.Protect("someone@school.example");
			// Domain gets what UseHelper.GetDomain returns, so the first licence check sees a
			// matching domain.
			saved.Domain = UseHelper.GetDomain();
			saved.Save();
			Config loaded = new Config();
			// Load returns "" on success; the test requires that before it reads any field.
			Assert.Equal("", loaded.Load());
			Assert.Equal("someone@school.example", StringHandler.Unprotect(loaded.Email));
			Assert.True(UseHelper.HasIndividualLicence(loaded));

			// Only the domain changes here, so losing the licence shows that the domain match, not
			// the email alone, decides it.
			saved.Domain = "OTHER\\someone";
			saved.Save();
			loaded = new Config();
			loaded.Load();
			Assert.False(UseHelper.HasIndividualLicence(loaded));
		}

		[Fact]
		public void UnreadableProtectedValuesGiveEmpty()
		{
			// A plain-text domain must not unprotect to itself and so pass HasIndividualLicence.
			Assert.Equal("", StringHandler.Unprotect(UseHelper.GetDomain()));
			// Short, over-long and null input must each return empty text; an exception would fail
			// the test.
			Assert.Equal("", StringHandler.Unprotect("1234"));
			Assert.Equal("", StringHandler.Unprotect("123456789012345678901234567890123456789012345678"));
			Assert.Equal("", StringHandler.Unprotect(null));
		}

		[Fact]
		public void ServerAnswersGiveLicenceDecisions()
		{
			// This answer text must set NoInternet and leave ErrorMessage empty; with a null
			// licence and a fresh Config, no licence holds.
			OhVersion offline = new OhVersion(null, "Unable to contact the internet");
			Assert.True(offline.NoInternet);
			Assert.Equal("", offline.ErrorMessage);
			Assert.False(UseHelper.HasAnyLicence(offline.Lic, new Config()));

			// Spaces and a trailing line break around the version text must not stop it from
			// parsing.
			OhVersion current = new OhVersion(new Licence("School", null), " 2.3.4.5\r\n");
			Assert.False(current.NoInternet);
			Assert.Equal("", current.ErrorMessage);
			// The parts DisplayLicenceState compares with the running version.
			Version running = new Version(2, 3, 4, 5);
			Assert.Equal(new[] { running.Major, running.Minor, running.MajorRevision, running.Revision }, new[] { current.Major, current.Minor, current.MajorRevision, current.Revision });
			Assert.False(UseHelper.HasSiteLicence(current.Lic));

			// Any other answer becomes the error message; the withdrawn case is checked after
			// ToUpper. Empty and null answers must still give some message.
			Assert.Equal("Licence not found", new OhVersion(null, "Licence not found").ErrorMessage);
			Assert.StartsWith("X", new OhVersion(null, "xLicence withdrawn").ErrorMessage.ToUpper());
			Assert.NotEqual("", new OhVersion(null, "").ErrorMessage);
			Assert.NotEqual("", new OhVersion(null, null).ErrorMessage);
		}

		[Fact]
		public void LicenceFileLineWithWrongKeyIsRefused()
		{
			// As MainWindow.GetSiteLicence splits a line: the last three characters are the key.
			string line = StringHandler.Protect("Some School") + "999";
			// LicenceUnprotect takes the protected text and the three-character key separately,
			// and must throw ApplicationException when the key does not fit.
			Assert.Throws<ApplicationException>(() => StringHandler.LicenceUnprotect(line.Substring(0, line.Length - 3), line.Substring(line.Length - 3)));
		}
	}
}
