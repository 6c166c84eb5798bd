/*
 * Stores people and their finger templates in SQLite. Execute and Query both build their commands
 * with Command and open a new connection for every statement. The document is the key in both
 * tables: a person row holds name, birth date and photo, and each finger row holds one finger's
 * image and template. Reads fill an existing Person, so a document with no rows leaves it
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Demo_DataBase
{
	/// <summary>
	/// The people and their fingers, in the SQLite file soltavia.db of the current directory.
	/// </summary>
	public static class DataBase
	{
		/// <summary>
		/// A relative path, so the file used is the one in the current directory at each call.
		/// </summary>
		private const string ConnectionString = "Data Source=soltavia.db";

		public static void Initialize()
		{
			// IF NOT EXISTS lets Initialize run on every start. The two-column key allows one row
			// per finger per person.
			Execute("CREATE TABLE IF NOT EXISTS person (doc TEXT PRIMARY KEY, name TEXT, birth TEXT, photo BLOB);" +
				"CREATE TABLE IF NOT EXISTS finger (doc TEXT, finger INTEGER, image BLOB, template BLOB, PRIMARY KEY (doc, finger))", null);
		}

		public static void CreatePerson(Person person)
		{
			// A document that is already stored breaks the primary key, and the insert throws
			// before any finger is written.
			Execute("INSERT INTO person (doc, name, birth, photo) VALUES ($doc, $name, $birth, $photo)", person);
			WriteFingers(person);
		}

		public static void UpdatePerson(Person person)
		{
			Execute("UPDATE person SET name = $name, birth = $birth, photo = $photo WHERE doc = $doc", person);
			// Deleting all finger rows and writing them again makes the stored fingers match the
			// dictionary, including removals.
			Execute("DELETE FROM finger WHERE doc = $doc", person);
			WriteFingers(person);
		}

		/// <summary>Reads the name and birth date of the person with the person's document.</summary>
		public static void ReadPerson(ref Person person)
		{
			// A lambda cannot capture a ref parameter, so it captures this local copy, which
			// refers to the same Person.
			Person p = person;
			Query("SELECT name, birth FROM person WHERE doc = $doc", p, r =>
			{
				p.Name = r.IsDBNull(0) ? null : r.GetString(0);
				p.BirthDate = r.GetDateTime(1);
			});
		}

		/// <summary>Reads the photo, the finger images and the templates of the person.</summary>
		public static void ReadPersonData(ref Person person)
		{
			Person p = person;
			Query("SELECT photo FROM person WHERE doc = $doc", p, r => p.photo = r.IsDBNull(0) ? null : (byte[])r[0]);
			ReadFingers(p, true);
		}

		/// <summary>Adds every stored person, with name, document, birth date and templates.</summary>
		public static void GetAll(ref List<Person> personList)
		{
			List<Person> list = personList;
			// Every person is read before any finger query, so each ReadFingers call opens its
			// connection after this one is closed.
			Query("SELECT doc, name, birth FROM person ORDER BY doc", null, r =>
				list.Add(new Person { Document = r.GetString(0), Name = r.IsDBNull(1) ? null : r.GetString(1), BirthDate = r.GetDateTime(2) }));
			foreach (Person p in list)
				ReadFingers(p, false);
		}

		/// <summary>
		/// With images false only templates are loaded, which is how GetAll reads for matching.
		/// </summary>
		private static void ReadFingers(Person person, bool images)
		{
			Query("SELECT finger, image, template FROM finger WHERE doc = $doc", person, r =>
			{
				if (images && !r.IsDBNull(1))
					person.fingers[r.GetInt32(0)] = (byte[])r[1];
				person.fingersTpt[r.GetInt32(0)] = (byte[])r[2];
			});
		}

		private static void WriteFingers(Person person)
		{
			// Only fingers with a template are written. An image without a template is dropped,
			// and a missing image is stored as NULL.
			foreach (KeyValuePair<int, byte[]> pair in person.fingersTpt)
			{
				byte[] image;
				person.fingers.TryGetValue(pair.Key, out image);
				Execute("INSERT INTO finger (doc, finger, image, template) VALUES ($doc, $finger, $image, $template)", person,
					new SqliteParameter("$finger", pair.Key),
					new SqliteParameter("$image", (object)image ?? DBNull.Value),
					new SqliteParameter("$template", pair.Value));
			}
		}

		private static SqliteCommand Command(SqliteConnection connection, string sql, Person person, SqliteParameter[] extra)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			if (person != null)
			{
				command.Parameters.AddWithValue("$doc", (object)person.Document ?? DBNull.Value);
				// Name, birth and photo are bound only for statements that use $name, which are
				// the insert and the update.
				if (sql.Contains("$name"))
				{
					command.Parameters.AddWithValue("$name", (object)person.Name ?? DBNull.Value);
					command.Parameters.AddWithValue("$birth", person.BirthDate);
					command.Parameters.AddWithValue("$photo", (object)person.photo ?? DBNull.Value);
				}
			}
			command.Parameters.AddRange(extra);
			return command;
		}

		private static void Execute(string sql, Person person, params SqliteParameter[] extra)
		{
			using (SqliteConnection connection = new SqliteConnection(ConnectionString))
			{
				connection.Open();
				Command(connection, sql, person, extra).ExecuteNonQuery();
			}
		}

		private static void Query(string sql, Person person, Action<SqliteDataReader> row)
		{
			using (SqliteConnection connection = new SqliteConnection(ConnectionString))
			{
				connection.Open();
				// The callback runs once per row; with no rows it never runs.
				using (SqliteDataReader reader = Command(connection, sql, person, new SqliteParameter[0]).ExecuteReader())
					while (reader.Read())
						row(reader);
			}
		}
	}
}
