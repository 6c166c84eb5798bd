/*
 * Tests the SoltaVia data layer and matcher. A person written to SQLite in a temporary directory
 * reads back field by field, both before and after an update. Templates made from two gradient
 * images show how DuplicateFingers, IdentifyPerson, Identify and Match decide.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Demo_DataBase;
using Dratavex.Biometric;
using Xunit;

public class DataBaseTests
{
    [Fact]
    public void PersonRoundTripsThroughCreateReadUpdateAndGetAll()
    {
        using (new TempWorkingDirectory())
        {
            DataBase.Initialize();
            Person ana = new Person { Name = "Ana", Document = "123", BirthDate = new DateTime(1990, 5, 17), photo = new byte[] { 1, 2 } };
            ana.fingers[3] = new byte[] { 9 };
            ana.fingersTpt[3] = new byte[] { 7, 7 };
            DataBase.CreatePerson(ana);
            DataBase.CreatePerson(new Person { Name = "Bia", Document = "456", BirthDate = new DateTime(2001, 1, 2) });

            Person read = new Person { Document = "123" };
            // ReadPerson fills the name and birth date, and ReadPersonData fills the photo, images
            // and templates, so both calls are needed to check every field.
            DataBase.ReadPerson(ref read);
            DataBase.ReadPersonData(ref read);
            Assert.Equal("Ana", read.Name);
            Assert.Equal(new DateTime(1990, 5, 17), read.BirthDate);
            Assert.Equal(new byte[] { 1, 2 }, read.photo);
            Assert.Equal(new byte[] { 9 }, read.fingers[3]);
            Assert.Equal(new byte[] { 7, 7 }, read.fingersTpt[3]);

            read.Name = "Ana Maria";
            read.fingersTpt = new Dictionary<int, byte[]> { { 5, new byte[] { 4 } } };
            read.fingers = new Dictionary<int, byte[]>();
            // The update replaces every finger row with those in fingersTpt, so finger 3
            // disappears and finger 5 is stored with no image.
            DataBase.UpdatePerson(read);

            List<Person> all = new List<Person>();
            DataBase.GetAll(ref all);
            // GetAll orders by document, so "123" comes before "456".
            Assert.Equal(new[] { "123", "456" }, all.ConvertAll(p => p.Document));
            Assert.Equal("Ana Maria", all[0].Name);
            Assert.Equal(new[] { 5 }, new List<int>(all[0].fingersTpt.Keys));
            Assert.Empty(all[1].fingersTpt);
        }
    }
}

public class BiometricCoreTests
{
    static byte[] Template(bool vertical)
    {
        using (Bitmap bmp = new Bitmap(32, 32))
        {
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // Coordinates run 0 to 31, so v runs 0 to 248 and stays within a colour byte.
                    // The horizontal and vertical gradients give two templates that are expected
                    // not to match.
                    int v = (vertical ? y : x) * 8;
                    bmp.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
            return BiometricCore.Extract(new BiometricSample(bmp, 197));
        }
    }

    static Person Person(string doc, params byte[][] tpts)
    {
        Person p = new Person { Document = doc };
        // Templates are keyed 0, 1, 2 in argument order.
        for (int i = 0; i < tpts.Length; i++)
            p.fingersTpt[i] = tpts[i];
        return p;
    }

    readonly BiometricCore core = new BiometricCore();
    readonly byte[] across = Template(false), down = Template(true);

    [Fact]
    public void DuplicateFingersWhenTwoOfThePersonsTemplatesMatch()
    {
        // A third template made from the same horizontal image matches the first one.
        Assert.True(core.DuplicateFingers(Person("1", across, down, Template(false))));
        Assert.False(core.DuplicateFingers(Person("1", across, down)));
    }

    [Fact]
    public void IdentifyPersonFindsAnotherPersonWithTheFingerOnly()
    {
        List<Person> stored = new List<Person> { Person("1", down), Person("2", across) };

        Assert.True(core.IdentifyPerson(stored, Person("3", Template(false))));
        // Person "2" is the only stored match, and the searched person's own document is skipped,
        // so nothing is found.
        Assert.False(core.IdentifyPerson(stored, Person("2", Template(false))));
        Assert.Same(stored[1], BiometricCore.Identify(stored, across));
        Assert.Null(BiometricCore.Identify(new List<Person> { Person("1", down) }, across));
    }

    [Fact]
    public void MatchingSomethingThatIsNoTemplateThrows()
    {
        // Match throws only for a negative score, so the zero-filled array of template length is
        // expected to give one.
        Assert.Throws<BiometricException>(() => BiometricCore.Match(across, new byte[across.Length]));
    }
}
