/*
 * Tests the Sql registry with its record base class, then the JNI bridge with Java methods
 * answered by C# handlers registered through AndroidJavaObject.Register. The database test opens
 * several named databases in a fresh temporary persistentDataPath. It checks which database each
 * record type reaches and that rows outlive Dispose of the registry. The bridge test first pins
 * the fallbacks before Startup, then installs the activity and helper objects and follows calls,
 * pause-driven login timeouts and listener callbacks through them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calveno.Sql;
using SQLite;
using UnityEngine;
using Xunit;

namespace Calveno.Tests
{
    /// <summary>
    /// The second attribute binds Item records to the database registered as "main". Note has no
    /// such attribute, and its rows go to the default database.
    /// </summary>
    [Table("items"), SQLiteAttribute.Table("main")]
    public class Item : SQLiteData<Item>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Note : SQLiteData<Note>
    {
        [PrimaryKey]
        public int Id { get; set; }
    }

    public class DeviceTests : EngineTest
    {
        [Fact]
        public void SQLiteDatabasesAndRecords()
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "calveno-sql-" + Guid.NewGuid().ToString("N"));
            Assert.True(Sql.SQLite.AddSQLite("main"));
            Assert.True(Sql.SQLite.AddSQLite("secret", "pw"));
            // Passing true marks "notes" as the default. Adding "main" again with another key
            // still returns true but leaves the default unchanged, as the next assert shows.
            Assert.True(Sql.SQLite.AddSQLite("notes", true));
            Assert.True(Sql.SQLite.AddSQLite("main", "other", true));
            Assert.Same(Sql.SQLite.GetSQLite("notes"), Sql.SQLite.GetSQLite());
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "secret.db")));
            Sql.SQLite.GetSQLite("main").CreateTable<Item>();
            Sql.SQLite.GetSQLite("notes").CreateTable<Note>();

            // Saving the same primary key twice replaces the row, so Id 1 ends up named "b".
            // Delete needs only the key filled in.
            new Item { Id = 1, Name = "a" }.Save();
            new Item { Id = 1, Name = "b" }.Save();
            new Item { Id = 2, Name = "c" }.Save();
            new Note { Id = 7 }.Save();
            Assert.Equal("b", Sql.SQLite.GetSQLite("main").Query<Item>("select * from items where Id = ?", 1).Single().Name);
            new Item { Id = 2 }.Delete();
            Assert.Equal(1, Sql.SQLite.GetSQLite("main").Table<Item>().Count());
            Assert.Equal(1, Sql.SQLite.GetSQLite().Table<Note>().Count());
            Assert.Throws<KeyNotFoundException>(() => Sql.SQLite.GetSQLite("nope"));

            // After Dispose, adding "main" alone makes it what GetSQLite() returns, and the row
            // saved earlier is still read back from its file.
            Sql.SQLite.Instance.Dispose();
            Assert.True(Sql.SQLite.AddSQLite("main"));
            Assert.Equal("b", Sql.SQLite.GetSQLite().Get<Item>(1).Name);
        }

        const string Player = "com.unity3d.player.UnityPlayer";
        const string Activity = "com.unity3d.player.UnityPlayerActivity";
        const string Bridge = "com.supremeking.official.unitybridge.UnityBridgeActivity";
        const string Helper = "com.supremeking.official.unitybridge.JniSystemHelp";

        [Fact]
        public void JniBridgeCallsTheActivityAndTimesOutLogins()
        {
            // Before Startup, every call returns its fallback: false, an empty string, or 65536
            // from CheckEmulator.
            var bridge = JniBridge.Instance;
            Assert.False(bridge.InitConfig("wx"));
            Assert.Equal("", bridge.GetSchemeQuery());
            Assert.False(bridge.LoginByAction(1));
            Assert.Equal(("", 65536L, ""), (bridge.GetDevice(), bridge.CheckEmulator(), bridge.GetCountry()));
            Assert.False(bridge.InstallApk("a.apk"));

            var calls = new List<string>();
            // The activity and helper objects are placed in these static fields before Startup.
            // Each Register call then supplies the Java method the bridge invokes by that name.
            new AndroidJavaClass(Player).SetStatic("currentActivity", new AndroidJavaObject(Activity));
            new AndroidJavaClass(Bridge).SetStatic("jniSystemHelp", new AndroidJavaObject(Helper));
            foreach (var method in new[] { "InitConfig", "ShareByWechat", "ShareByZalo" })
            {
                AndroidJavaObject.Register(Activity, method, (o, a) => { calls.Add(method + " " + a[0]); return null; });
            }
            AndroidJavaObject.Register(Activity, "GetSchemeQuery", (o, a) => "room=3");
            AndroidJavaObject.Register(Activity, "LoginByWechat", (o, a) => true);
            AndroidJavaObject.Register(Activity, "LoginByFacebook", (o, a) => false);
            AndroidJavaObject.Register(Activity, "LoginByZalo", (o, a) => true);
            AndroidJavaObject.Register(Activity, "InstallApk", (o, a) => (string)a[0] == "a.apk");
            AndroidJavaObject.Register(Helper, "GetDeviceID", (o, a) => "dev");
            AndroidJavaObject.Register(Helper, "checkEmulator", (o, a) => 1L);
            AndroidJavaObject.Register(Helper, "GetCountry", (o, a) => "KH");
            var received = new List<string>();
            AppConfig.Instance.jniListener = received.Add;
            Assert.True(bridge.Startup());

            Assert.True(bridge.InitConfig("wx"));
            Assert.Equal("room=3", bridge.GetSchemeQuery());
            // Action 2 reaches a handler that returns false and action 9 maps to no login method,
            // so both fail. Action 3 succeeds.
            Assert.False(bridge.LoginByAction(2));
            Assert.False(bridge.LoginByAction(9));
            Assert.True(bridge.LoginByAction(3));
            bridge.JniBridgeCallback("{\"action\":3,\"code\":0,\"data\":\"ok\"}");
            Assert.Equal(new[] { "{\"action\":3,\"code\":0,\"data\":\"ok\"}" }, received);

            // back from the login app with no answer: reported as failed after 6 s of frames
            Assert.True(bridge.LoginByAction(1));
            // Resuming after a pause starts the wait. 350 frames at 1/60 s is about 5.8 s, short
            // of 6 s, so nothing is reported yet. 20 more frames bring it to about 6.2 s, when the
            // failure JSON with code -1 arrives.
            Engine.Pause(true);
            Engine.Pause(false);
            Engine.Frames(350, 1f / 60);
            Assert.Single(received);
            Engine.Frames(20, 1f / 60);
            Assert.Equal("{\"action\":1, \"code\":-1, \"data\":\"\"}", received.Last());
            // an answer within the 6 s stops the report
            Assert.True(bridge.LoginByAction(1));
            Engine.Pause(true);
            Engine.Pause(false);
            // A callback for action 1 during the wait cancels the report. After 400 more frames
            // only that callback has been added, for three entries in all.
            Engine.Frames(60);
            bridge.JniBridgeCallback("{\"action\":1,\"code\":0,\"data\":\"\"}");
            Engine.Frames(400);
            Assert.Equal(3, received.Count);

            // Action 2 records nothing. Actions 1 and 3 pass the JSON text as the only argument to
            // their share method.
            bridge.ShareByAction(1, "{w}");
            bridge.ShareByAction(3, "{z}");
            bridge.ShareByAction(2, "{f}");
            Assert.Equal(new[] { "InitConfig wx", "ShareByWechat {w}", "ShareByZalo {z}" }, calls);
            Assert.Equal(Crypto.MD5(""), bridge.GetMacAddress());
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", bridge.GetMacAddress());
            Assert.Equal(("dev", 1L, "KH"), (bridge.GetDevice(), bridge.CheckEmulator(), bridge.GetCountry()));
            Assert.True(bridge.InstallApk("a.apk"));
            Assert.False(bridge.InstallApk("b.apk"));

            AndroidJavaObject started = null;
            // Share builds a send intent, wraps it with createChooser and starts the chooser. The
            // captured chooser's constructor arguments are the inner intent and the title.
            new AndroidJavaClass("android.content.Intent").SetStatic("EXTRA_TEXT", new AndroidJavaObject("java.lang.String", "android.intent.extra.TEXT"));
            AndroidJavaObject.Register("android.content.Intent", "createChooser", (o, a) => new AndroidJavaObject("android.content.Intent", a));
            AndroidJavaObject.Register(Activity, "startActivity", (o, a) => started = (AndroidJavaObject)a[0]);
            JniBridge.Share("look", "Share with");
            Assert.Equal("Share with", started.constructorArgs[1]);
            Assert.Equal("android.content.Intent", ((AndroidJavaObject)started.constructorArgs[0]).className);
        }
    }
}
