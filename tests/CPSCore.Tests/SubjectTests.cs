/*
 * Each test saves subjects with the CPSpro2010 kind through the fixture's in-memory serialization
 * and reads them back through Subject's static lookups. The tests check what survives that round
 * trip: biography items, a nested list item, a data section, the modification history, and an id
 * that changes only in letter case. xUnit creates a new class instance for each test, so each test
 * gets its own Fixture and an empty in-memory file system.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core.IO;
using Xunit;

namespace CPSCore.Tests
{
    public sealed class SubjectTests
    {
        private readonly Fixture _f = new Fixture();

        [Fact]
        public void SubjectWithBiographyIsSavedListedAndLoaded()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "s-1");
            subject.CreateInformationItem("lastname", "string", "Doe", false);
            subject.CreateInformationItem("address", "string", "1 Main Street\nSpringfield", false);
            // The list item holds an empty value and one child; after loading, the child is read
            // by the dotted path "educations.education".
            subject.CreateInformationItem("educations", "list", string.Empty, false).CreateInformationItem("education", "string", "College", false);
            subject.AddDataSection("health", "Other Health Problems").AddItem(new DateTime(2024, 5, 1, 10, 0, 0), "text/plain", "none known");
            subject.Save(SerializerKind.CPSpro2010);

            // The file is named after the id and sits in a folder of the same name under the
            // subjects path set in the fixture's config.
            Assert.True(_f.FileSystem.FileExists(Path.Combine(_f.Dir, "subjects", "s-1", "s-1.cps")));
            Assert.Equal(new[] { "s-1" }, Subject.GetSubjectIds(_f.Serialization, _f.Config));
            // GetSubjects deserializes each subject through the CPSpro2010 serializer it is given,
            // while GetSubjectIds above returns only the ids.
            Subject listed = Subject.GetSubjects(_f.Serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010), _f.Config).Single();
            Assert.Equal("s-1", listed.Id);

            Subject loaded = Subject.GetSubject(_f.Serialization, _f.Config, "s-1");
            Assert.Equal("Doe", loaded.GetInformationItemValue("lastname"));
            Assert.Equal("1 Main Street\nSpringfield", loaded.GetInformationItemValue("address"));
            Assert.Equal("College", loaded.GetInformationItemValue("educations.education"));
            SubjectDataItem item = loaded.GetDataSection("health").Items.Single();
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0), item.Created);
            Assert.Equal("none known", item.TextItems.Single().Value);
            // A subject read back from disk reports RequiresReview as true.
            Assert.True(loaded.RequiresReview);
        }

        [Fact]
        public void ModificationHistoryOutlivesALoadAndASecondSave()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "s-6");
            subject.ModifiedBy.Add(new SubjectModifiedByAttribute("ann", new DateTime(2024, 5, 1, 10, 0, 0)));
            subject.ModifiedBy.Add(new SubjectModifiedByAttribute("bob", new DateTime(2024, 5, 2, 11, 30, 0)));
            subject.Save(SerializerKind.CPSpro2010);

            // Loading and then saving again must keep both entries; the strings below check
            // examiner, date and minute, in the order they were added.
            Subject.GetSubject(_f.Serialization, _f.Config, "s-6").Save(SerializerKind.CPSpro2010);
            Subject loaded = Subject.GetSubject(_f.Serialization, _f.Config, "s-6");

            Assert.Equal(new[] { "ann@2024-05-01T10:00", "bob@2024-05-02T11:30" }, loaded.ModifiedBy.Select(m => m.Examiner + "@" + m.When.ToString("yyyy-MM-ddTHH:mm")));
        }

        [Fact]
        public void SubjectIdCanChangeInLetterCaseOnly()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "s-5");
            subject.Save(SerializerKind.CPSpro2010);

            // Renaming to "S-5" changes only the case, so the subject is still found under "s-5"
            // and now reports its id as "S-5".
            subject.Rename("S-5", false);

            Assert.Equal("S-5", Subject.GetSubject(_f.Serialization, _f.Config, "s-5").Id);
        }
    }
}
