/*
 * Converts a CPS.Subject to and from a fixed-width text record in which every field sits at a set
 * byte width. Deserialize reads the fields in sequence into one shared buffer and builds the
 * subject from them: simple values, nested list items, a created timestamp, and free-text data
 * sections stamped with that timestamp. Serialize writes the same kinds of values, padded to the
 * same widths with CR LF pairs between blocks, turning enum names back into numbers. A failure
 * while reading a field becomes a ValidationException unless IgnoreValidationErrors is set. In
 * that case the field is skipped or a default is used.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Prinonia.Core.IO;
using Prinonia.Core.Config;
using Prinonia.Core;

namespace CPSCore.IO.Subject
{
    /// <summary>
    /// Members used here but not declared in this class, such as IgnoreValidationErrors, Config and
    /// GetSerialization, come from the Serializer&lt;CPS.Subject&gt; base.
    /// </summary>
    public class LegacySerializer : Serializer<CPS.Subject>
    {
        #region Constructors

        public LegacySerializer(ISerialization serialization, IReadOnlyConfig config)
            : base(serialization, config)
        {

        }

        #endregion
        #region Methods
        /// <summary>
        /// Returns false for any evidence bytes, so this serializer never reports that it
        /// recognises a buffer by its content.
        /// </summary>
        public override bool CanDeserialize(byte[] evidence)
        {
            return false;
        }
        private string ReadString(BinaryReader br, uint numBytes, Encoding encoding)
        {
            byte[] bytes = br.ReadBytes((int)numBytes);
            if (CStyleStrLen(bytes) < numBytes)
            {
                for (int i = 0; i < numBytes; i++)
                {
                    if (bytes[i] == 0) bytes[i] = 0x20;
                }
            }
            return encoding.GetString(bytes, 0, CStyleStrLen(bytes));
        }
        private int CStyleStrLen(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] == 0)
                {
                    return i;
                }
            }
            return bytes.Length;
        }
        /// <summary>
        /// Each field follows the same pattern: read a fixed byte count into the shared buffer,
        /// decode exactly that many bytes, trim, then store the value only if it is non-empty. The
        /// version and id always throw on failure. Every later field throws only when
        /// IgnoreValidationErrors is false; otherwise the field is skipped and reading goes on at
        /// the next offset.
        /// </summary>
        protected override CPS.Subject Deserialize(Stream inputStream, Encoding encoding)
        {
            // Disposing the BinaryReader at the end of the using block also closes inputStream.
            using (BinaryReader re = new BinaryReader(inputStream))
            {
                // One 1024-byte buffer is reused for every field, which is large enough for the
                // widest field (256 bytes). Each decode reads from index 0 with the length just
                // requested, so bytes left over from earlier, longer fields are not included.
                byte[] encodedBytes = new byte[1024];
                Version version = new Version(0, 0);
                string id = "";
                int year = 0;
                int month = 0;
                int day = 0;

                try
                {
                    re.Read(encodedBytes, 0, 5);
                    string verstr = encoding.GetString(encodedBytes, 0, 5);
                    // If the 5 characters are not a dotted version, a plain integer is tried. For
                    // example, "   12" becomes version 12.0, and anything else becomes 0.0.
                    if (!Version.TryParse(verstr, out version))
                    {
                        int intver = 0;
                        if (int.TryParse(verstr, out intver))
                        {
                            version = new Version(intver, 0);
                        }
                        else
                        {
                            version = new Version(0, 0);
                        }
                    }
                    // Consumes the single separator byte that follows the version; Serialize
                    // writes a space there.
                    inputStream.ReadByte();	// skip string termination
                }
                catch (Exception ex)
                {
                    // Unlike the fields that follow, version and id errors are rethrown whatever
                    // IgnoreValidationErrors says.
                    throw new ValidationException("Version", string.Empty, "LegacySerializer", ex);
                }
                try
                {
                    re.Read(encodedBytes, 0, 32);
                    id = encoding.GetString(encodedBytes, 0, 32).Trim();
                }
                catch (Exception ex)
                {
                    throw new ValidationException("SubjectID", string.Empty, "LegacySerializer", ex);
                }
                // The subject is created with the id first, and every later field is attached to
                // it as an information item or data section.
                CPS.Subject subject = new CPS.Subject(GetSerialization(), Config, id);
                subject.Version = version;

                string tempString;
                tempString = string.Empty;
                // LASTNAME
                try
                {
                    // Name fields are 14 bytes each. An all-blank field creates no item, so the
                    // subject simply lacks "lastname".
                    re.Read(encodedBytes, 0, 14);
                    tempString = encoding.GetString(encodedBytes, 0, 14).Trim();
                    if (tempString.Length > 0)
                    {
                        subject.CreateInformationItem("lastname", "string", tempString, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("LastName", string.Empty, "LegacySerializer", ex);
                    }
                }
                // FIRSTNAME
                try
                {
                    re.Read(encodedBytes, 0, 14);
                    tempString = encoding.GetString(encodedBytes, 0, 14).Trim();
                    if (tempString.Length > 0)
                    {
                        subject.CreateInformationItem("firstname", "string", tempString, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("FirstName", string.Empty, "LegacySerializer", ex);
                    }
                }
                // MIDDLENAME
                try
                {
                    re.Read(encodedBytes, 0, 14);
                    tempString = encoding.GetString(encodedBytes, 0, 14).Trim();
                    if (tempString.Length > 0)
                    {
                        subject.CreateInformationItem("middlename", "string", tempString, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("MiddleName", string.Empty, "LegacySerializer", ex);
                    }
                }
                // EDUCATION
                try
                {
                    re.Read(encodedBytes, 0, 24);
                    tempString = encoding.GetString(encodedBytes, 0, 24).Trim();
                    if (tempString.Length > 0)
                    {
                        // Education is stored as a "education" child of an "educations" list item;
                        // Serialize reads it back by the dotted path "educations.education".
                        subject.CreateInformationItem("educations", "list", string.Empty, IgnoreValidationErrors).CreateInformationItem("education", "string", tempString, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Education", string.Empty, "LegacySerializer", ex);
                    }
                }
                // ETHNICITY
                try
                {
                    re.Read(encodedBytes, 0, 24);
                    tempString = encoding.GetString(encodedBytes, 0, 24).Trim();
                    if (tempString.Length > 0)
                    {
                        subject.CreateInformationItem("ethnicities", "list", string.Empty, IgnoreValidationErrors).CreateInformationItem("ethnicity", "string", tempString, this.IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Ethnicity", string.Empty, "LegacySerializer", ex);
                    }
                }
                // CITIZENSHIP
                try
                {
                    re.Read(encodedBytes, 0, 24);
                    tempString = encoding.GetString(encodedBytes, 0, 24).Trim();
                    if (tempString.Length > 0)
                    {
                        subject.CreateInformationItem("citizenships", "list", string.Empty, IgnoreValidationErrors).CreateInformationItem("citizenship", "string", tempString, this.IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Citizenship", string.Empty, "LegacySerializer", ex);
                    }
                }
                //SSN
                try
                {
                    // SSN field, 14 bytes.
                    re.Read(encodedBytes, 0, 14);
                    tempString = encoding.GetString(encodedBytes, 0, 14).Trim();
                    // clear out any dashes or periods
                    if (tempString.IndexOf('-') != -1 || tempString.IndexOf('.') != -1)
                    {
                        tempString = tempString.Replace("-", "");
                        tempString = tempString.Replace(".", "");
                    }
                    // For example, "123.45.6789" becomes "123456789", which passes the check and
                    // is stored as "123-45-6789". Values that do not reduce to nine digits are
                    // stored as they stand.
                    if (tempString.Length == 9 && System.Text.RegularExpressions.Regex.IsMatch(tempString, @"\d{9}"))
                    {
                        tempString = string.Format("{0}-{1}-{2}", tempString.Substring(0, 3), tempString.Substring(3, 2), tempString.Substring(5, 4));
                        subject.CreateInformationItem("ssn", "ssnType", tempString, IgnoreValidationErrors);
                    }
                    else
                    {
                        // Unlike the other text fields, an ssn item is created here even when the
                        // trimmed value is empty.
                        subject.CreateInformationItem("ssn", "ssnType", tempString, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!this.IgnoreValidationErrors)
                    {
                        throw new ValidationException("SSN", string.Empty, "LegacySerializer", ex);
                    }
                }
                //DATE OF BIRTH
                DateTime dob = new DateTime(1900, 1, 1);
                // dob starts at 1900-01-01, which serves as the "no date" marker checked after
                // this block.
                try
                {
                    re.Read(encodedBytes, 0, 14);
                    tempString = encoding.GetString(encodedBytes, 0, 14).Trim();
                    // Only the form yyyy/MM/dd is accepted: 10 characters, with slashes at index 4
                    // and 7. For example, "1975/04/09" gives year 1975, month 4 and day 9.
                    if (tempString != "" && tempString.Length == 10 && tempString[4] == '/' && tempString[7] == '/')
                    {
                        // Parse or range errors in the date are swallowed here even when
                        // IgnoreValidationErrors is false, leaving dob at the marker value.
                        try
                        {
                            year = int.Parse(tempString.Substring(0, 4));
                            month = int.Parse(tempString.Substring(5, 2));
                            day = int.Parse(tempString.Substring(8, 2));
                            dob = new DateTime(year, month, day);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("DateOfBirth", string.Empty, "LegacySerializer", ex);
                    }
                }
                // Any date whose year is 1900 is treated as absent, including a real date in that
                // year. A kept date is stored as yyyy-MM-dd, for example "1975-04-09".
                if ((1900) != dob.Year)
                {
                    subject.CreateInformationItem("dateofbirth", "date", dob.ToString("yyyy-MM-dd"), IgnoreValidationErrors);
                }
                // The free-text blocks are held in locals and turned into data sections only at
                // the end, once the created timestamp they are stamped with has been read.
                string healthProblems = string.Empty;
                try
                {
                    // The 2 bytes discarded before each 256-byte block are the CR LF pair
                    // Serialize writes ahead of it.
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    // ReplaceNL turns each pair of 0x01 characters in the text into a single
                    // space.
                    healthProblems = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("HealthProblems", string.Empty, "LegacySerializer", ex);
                    }
                }
                string drugsInfo = string.Empty;
                try
                {
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    drugsInfo = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("DrugsInfo", string.Empty, "LegacySerializer", ex);
                    }
                }
                string priorPolygraph = string.Empty;
                try
                {
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    priorPolygraph = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("PriorPolygraph", string.Empty, "LegacySerializer", ex);
                    }
                }
                string cardioProblems = string.Empty;
                try
                {
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    cardioProblems = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("CardioProblems", string.Empty, "LegacySerializer", ex);
                    }
                }
                string psychiatricInfo = string.Empty;
                try
                {
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    psychiatricInfo = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("PsychiatricInfo", string.Empty, "LegacySerializer", ex);
                    }
                }
                string seizuresInfo = string.Empty;
                try
                {
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    seizuresInfo = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("SeizuresInfo", string.Empty, "LegacySerializer", ex);
                    }
                }
                //SEX
                try
                {
                    // Skips the 2 separator bytes and then a 5-byte field, the age Serialize
                    // writes, before reading the 5-byte sex code.
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 5);
                    // The decoded age is discarded.
                    encoding.GetString(encodedBytes, 0, 5);
                    re.Read(encodedBytes, 0, 5);
                    tempString = encoding.GetString(encodedBytes, 0, 5).Trim();
                    if (tempString.Length > 0)
                    {
                        // The numeric code is turned into its GenderType name. A number with no
                        // matching member gives null and no item. Non-numeric text makes int.Parse
                        // throw, which is handled like any other field error.
                        tempString = Enum.GetName(typeof(CPS.GenderType), (int.Parse(tempString)));
                        if (tempString != null && tempString.Length > 0)
                        {
                            subject.CreateInformationItem("sex", "sexType", tempString, this.IgnoreValidationErrors);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Sex", string.Empty, "LegacySerializer", ex);
                    }
                }
                // MARITAL STATUS
                try
                {
                    re.Read(encodedBytes, 0, 5);
                    tempString = encoding.GetString(encodedBytes, 0, 5).Trim();
                    if (tempString.Length > 0)
                    {
                        // Same numeric-to-name conversion as sex, using LegacyMaritalStatusType.
                        tempString = Enum.GetName(typeof(CPS.LegacyMaritalStatusType), (int.Parse(tempString)));
                        if (tempString != null)
                        {
                            subject.CreateInformationItem("maritalstatus", "maritalstatusType", tempString, this.IgnoreValidationErrors);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("MaritalStatus", string.Empty, "LegacySerializer", ex);
                    }
                }
                // HEALTH SATUS
                try
                {
                    re.Read(encodedBytes, 0, 5);
                    tempString = encoding.GetString(encodedBytes, 0, 5).Trim();
                    if (tempString.Length > 0)
                    {
                        // Same numeric-to-name conversion, using HealthType.
                        tempString = Enum.GetName(typeof(CPS.HealthType), (int.Parse(tempString)));
                        if (tempString != null)
                        {
                            subject.CreateInformationItem("health", "healthType", tempString, this.IgnoreValidationErrors);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Health", string.Empty, "LegacySerializer", ex);
                    }
                }
                // SLEEP STATUS
                try
                {
                    re.Read(encodedBytes, 0, 5);
                    tempString = encoding.GetString(encodedBytes, 0, 5).Trim();
                    // Sleep is stored as the raw trimmed text, with no enum conversion; "0" is
                    // treated the same as blank.
                    if (tempString.Length > 0 && tempString != "0")
                    {
                        subject.CreateInformationItem("sleep", "sleepType", tempString, this.IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Sleep", string.Empty, "LegacySerializer", ex);
                    }
                }
                // The next six 5-byte fields form the created timestamp. int.Parse accepts the
                // surrounding padding spaces, so " 2004" parses as 2004.
                try
                {
                    // YEAR
                    re.Read(encodedBytes, 0, 5);
                    year = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    // The fallback value is used only when errors are ignored, since otherwise the
                    // exception propagates. The same holds for month, day, hour, minute and
                    // second, which fall back to 1990-01-01 00:00:00.
                    year = 1990;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Year", string.Empty, "LegacySerializer", ex);
                    }
                }
                try
                {
                    // MONTH
                    re.Read(encodedBytes, 0, 5);
                    month = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    month = 1;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Month", string.Empty, "LegacySerializer", ex);
                    }
                }
                try
                {
                    // DAY
                    re.Read(encodedBytes, 0, 5);
                    day = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    day = 1;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Day", string.Empty, "LegacySerializer", ex);
                    }
                }
                int hour = 0;
                try
                {
                    // HOUR
                    re.Read(encodedBytes, 0, 5);
                    hour = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    hour = 0;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Hour", string.Empty, "LegacySerializer", ex);
                    }
                }
                int minute = 0;
                try
                {
                    // MINUTE
                    re.Read(encodedBytes, 0, 5);
                    minute = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    minute = 0;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Minute", string.Empty, "LegacySerializer", ex);
                    }
                }
                int second = 0;
                try
                {
                    // SECOND
                    re.Read(encodedBytes, 0, 5);
                    second = int.Parse(encoding.GetString(encodedBytes, 0, 5));
                }
                catch (Exception ex)
                {
                    second = 0;
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Second", string.Empty, "LegacySerializer", ex);
                    }
                }
                // The assembled timestamp must be set before the data sections below are added,
                // because each section item is stamped with subject.Created.
                subject.SetCreated(new DateTime(year, month, day, hour, minute, second));
                // STREET
                try
                {
                    // Street address, 256 bytes, with 0x01 pairs turned into spaces.
                    re.Read(encodedBytes, 0, 256);
                    string streetAddress = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                    if (streetAddress.Length > 0)
                    {
                        // Built as a three-level path, street-addresses → address → street,
                        // matching the dotted path Serialize reads.
                        subject.CreateInformationItem("street-addresses", "list", string.Empty, IgnoreValidationErrors)
                            .CreateInformationItem("address", "list", string.Empty, IgnoreValidationErrors)
                            .CreateInformationItem("street", "string", streetAddress, IgnoreValidationErrors);
                    }
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("Street", string.Empty, "LegacySerializer", ex);
                    }
                }

                string otherInfo = string.Empty;
                try
                {
                    // Like the other free-text blocks, 2 discarded separator bytes are followed by
                    // 256 bytes of text.
                    re.Read(encodedBytes, 0, 2);
                    re.Read(encodedBytes, 0, 256);
                    otherInfo = ReplaceNL(encoding.GetString(encodedBytes, 0, 256).Trim());
                }
                catch (Exception ex)
                {
                    if (!IgnoreValidationErrors)
                    {
                        throw new ValidationException("OtherInfo", string.Empty, "LegacySerializer", ex);
                    }
                }
                // Each non-empty block becomes a data section with a fixed key and title holding
                // one item dated at subject.Created. Empty blocks produce no section.
                if (healthProblems.Length > 0)
                {
                    subject.AddDataSection("health", "Other Health Problems").AddItem(subject.Created, healthProblems);
                }
                if (drugsInfo.Length > 0)
                {
                    subject.AddDataSection("drugs", "Alcohol/Drugs/Medications").AddItem(subject.Created, drugsInfo);
                }
                if (priorPolygraph.Length > 0)
                {
                    subject.AddDataSection("polygraph", "Prior Polygraph").AddItem(subject.Created, priorPolygraph);
                }
                if (cardioProblems.Length > 0)
                {
                    subject.AddDataSection("cardiovascular", "Cardiovascular Problems").AddItem(subject.Created, cardioProblems);
                }
                if (psychiatricInfo.Length > 0)
                {
                    subject.AddDataSection("psychiatric", "Psychiatric Treatment").AddItem(subject.Created, psychiatricInfo);
                }
                if (seizuresInfo.Length > 0)
                {
                    subject.AddDataSection("seizures", "Seizures, Fainting, etc.").AddItem(subject.Created, seizuresInfo);
                }
                if (otherInfo.Length > 0)
                {
                    subject.AddDataSection("other", "Other Information").AddItem(subject.Created, otherInfo);
                }
                return subject;
            }
        }

        /// <summary>
        /// Writes with UTF-8 whatever encoding Deserialize was given. Each value is padded to its
        /// width and then only the first N bytes are written, so longer values, or text whose
        /// multi-byte characters push the byte count past N, are cut off.
        /// </summary>
        protected override void Serialize(CPS.Subject subject, Stream stream)
        {
            Encoding encoding = Encoding.UTF8;
            byte[] space = new byte[] { 0x20 };
            byte[] newline = new byte[] { 0x0D, 0x0A };
            // Minor is written with two digits and the whole string is right-aligned in 5
            // characters. For example, version 3.1 becomes "3.01" and then " 3.01".
            string str = string.Format("{0}.{1:00}", subject.Version.Major, subject.Version.Minor);
            stream.Write(encoding.GetBytes(str.PadLeft(5)), 0, 5);
            // The single space fills the byte that Deserialize skips after the version.
            stream.Write(space, 0, 1);
            stream.Write(encoding.GetBytes(subject.Id.PadRight(32)), 0, 32);
            str = subject.GetInformationItemValue("lastname");
            stream.Write(encoding.GetBytes(str.PadRight(14)), 0, 14);
            str = subject.GetInformationItemValue("firstname");
            stream.Write(encoding.GetBytes(str.PadRight(14)), 0, 14);
            str = subject.GetInformationItemValue("middlename");
            stream.Write(encoding.GetBytes(str.PadRight(14)), 0, 14);
            str = subject.GetInformationItemValue("educations.education");
            stream.Write(encoding.GetBytes(str.PadRight(24)), 0, 24);
            str = subject.GetInformationItemValue("ethnicities.ethnicity");
            stream.Write(encoding.GetBytes(str.PadRight(24)), 0, 24);
            str = subject.GetInformationItemValue("citizenships.citizenship");
            stream.Write(encoding.GetBytes(str.PadRight(24)), 0, 24);
            str = subject.GetInformationItemValue("ssn");
            stream.Write(encoding.GetBytes(str.PadRight(14)), 0, 14);
            // The date of birth is re-parsed from its stored text. If it is missing or
            // unparseable, 14 spaces are written and the age stays 0.
            str = subject.GetInformationItemValue("dateofbirth");
            int statage = 0;
            try
            {
                DateTime dob = DateTime.Parse(str);
                // Written in invariant culture as yyyy/MM/dd, the only form Deserialize accepts.
                // For example, 1975-04-09 becomes "1975/04/09" followed by 4 spaces.
                stream.Write(encoding.GetBytes(dob.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture).PadRight(14)), 0, 14);
                // Age in whole years, computed from days elapsed divided by 365.25. For example,
                // 10000 days gives 27.38, which is truncated to 27.
                statage = (int)((DateTime.Now - dob).TotalDays / 365.25);
            }
            catch
            {
                stream.Write(encoding.GetBytes(string.Empty.PadRight(14)), 0, 14);
            }
            // A CR LF pair precedes each 256-byte block; Deserialize consumes these pairs with its
            // 2-byte reads.
            stream.Write(newline, 0, 2);
            // Each block holds only the first text of the first item in the named section.
            str = this.GetDataSectionItem(subject, "health");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "drugs");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "polygraph");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "cardiovascular");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "psychiatric");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "seizures");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);

            // The age, right-aligned in 5 characters; Deserialize reads this slot and discards it.
            stream.Write(encoding.GetBytes(statage.ToString("0").PadLeft(5)), 0, 5);
            str = subject.GetInformationItemValue("sex");
            try
            {
                // Turns the stored enum name into its numeric code. If the name does not parse,
                // the raw string is written instead.
                str = ((int)((CPSCore.CPS.GenderType)Enum.Parse(typeof(CPSCore.CPS.GenderType), str))).ToString();
            }
            catch
            {
            }
            stream.Write(encoding.GetBytes(str.PadLeft(5)), 0, 5);
            str = subject.GetInformationItemValue("maritalstatus");
            try
            {
                str = ((int)((CPSCore.CPS.LegacyMaritalStatusType)Enum.Parse(typeof(CPSCore.CPS.LegacyMaritalStatusType), str))).ToString();
            }
            catch
            {
            }
            stream.Write(encoding.GetBytes(str.PadLeft(5)), 0, 5);
            str = subject.GetInformationItemValue("health");
            try
            {
                str = ((int)((CPSCore.CPS.HealthType)Enum.Parse(typeof(CPSCore.CPS.HealthType), str))).ToString();
            }
            catch
            {
            }
            stream.Write(encoding.GetBytes(str.PadLeft(5)), 0, 5);
            // Sleep is written as raw text, right-aligned in 5 characters, mirroring the raw read.
            str = subject.GetInformationItemValue("sleep");
            stream.Write(encoding.GetBytes(str.PadLeft(5)), 0, 5);
            // Each created-date part is right-aligned in 5 characters. For example, year 2004 is
            // written as " 2004" and month 3 as "    3".
            stream.Write(encoding.GetBytes(subject.Created.Year.ToString().PadLeft(5)), 0, 5);
            stream.Write(encoding.GetBytes(subject.Created.Month.ToString().PadLeft(5)), 0, 5);
            stream.Write(encoding.GetBytes(subject.Created.Day.ToString().PadLeft(5)), 0, 5);
            stream.Write(encoding.GetBytes(subject.Created.Hour.ToString().PadLeft(5)), 0, 5);
            stream.Write(encoding.GetBytes(subject.Created.Minute.ToString().PadLeft(5)), 0, 5);
            stream.Write(encoding.GetBytes(subject.Created.Second.ToString().PadLeft(5)), 0, 5);

            stream.Write(newline, 0, 2);
            str = subject.GetInformationItemValue("street-addresses.address.street");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
            str = this.GetDataSectionItem(subject, "other");
            stream.Write(encoding.GetBytes(str.PadRight(256)), 0, 256);
            stream.Write(newline, 0, 2);
        }
        /// <summary>
        /// Returns the first text of the first item in a section. It returns an empty string when
        /// the section is missing, has no items, or its first item has no text.
        /// </summary>
        private string GetDataSectionItem(CPS.Subject subject, string section)
        {
            CPS.SubjectDataSection sds = subject.GetDataSection(section);
            if (sds == null || sds.ItemsCount == 0)
            {
                return string.Empty;
            }
            CPS.SubjectDataItem sdi = null;
            // Only the first element is wanted; the loop breaks straight after taking it.
            foreach (CPS.SubjectDataItem tmp in sds.Items)
            {
                sdi = tmp;
                break;
            }
            CPS.SubjectDataItem.Text sdt = null;
            foreach (CPS.SubjectDataItem.Text tmp in sdi.TextItems)
            {
                sdt = tmp;
                break;
            }
            if (sdt != null)
            {
                return sdt.Value;
            }
            return string.Empty;
        }
        /// <summary>
        /// Used only on the read path, where it collapses each two-character 0x01 run into one
        /// space.
        /// </summary>
        private static string ReplaceNL(string text)
        {
            return text.Replace(new string(new char[] { (char)0x01, (char)0x01 }), " ");
        }
        public override string GetSerializationDirectoryName()
        {
            return ".";
        }
        public override string GetFileExtension()
        {
            return "BIO";
        }
        #endregion
    }
}
