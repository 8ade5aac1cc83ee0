/*
 * Checks the Android shell on the device: creating the main activity must leave a running app in
 * demo mode with one profile and the demo server, and configuration edits must survive being saved
 * and read back into a new configuration. Both tests do their work inside DroidDevice.OnMain. The
 * "Device" collection makes xUnit run them one after another with the other device tests, never in
 * parallel.
 */
using BriraRa.Data;
using BriraRa.Forms.Droid;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Tests;

[Collection("Device")]
public class ShellTests
{
    [Fact]
    public void MainActivityStartsTheAppInDemoModeWithTheDefaultProfileAndTheDemoServer()
    {
        var app = DroidDevice.OnMain(() =>
        {
            // The activity is created with no saved state, and App.Current is read inside the same
            // main-thread call once creation has run.
            new MainActivity().PerformCreate(null);
            return BriraRa.Forms.App.Current;
        });

        Assert.IsType<Xamarin.Forms.MasterDetailPage>(app.MainPage);
        // Assert.Single fails unless there is exactly one profile, so this also checks that a
        // fresh start creates no second profile.
        Assert.Equal("one", Assert.Single(app.Config.Profiles).Area);
        Assert.True(Assert.Single(app.Config.Connections).IsDemoServer);
        Assert.Same(app.Config.Profiles[0], app.CurrentProfile);
        Assert.True(app.IsLicenseDemo);
    }

    [Fact]
    public void ProfilesAndConnectionsSavedInTheConfigurationAreReadBackFromTheSharedPreferences()
    {
        // The configuration page works on the main thread, where a running app raises its property changes.
        DroidDevice.OnMain(() =>
        {
            // Each call builds a fresh Config over the same data folder and passes it to
            // Preferences.Setup, so the second call reads back what Save stored rather than
            // reusing the edited objects.
            Config NewConfig()
            {
                var config = new Config("android", "tablet", new DataProviderSQLite(), DroidDevice.DataFolder, DroidDevice.DataFolder);
                Preferences.Setup(config);
                return config;
            }
            var edit = new ConfigViewModel(NewConfig());
            edit.Profiles[0].CodAge = "7";
            edit.Profiles[0].Password = "segreta";
            edit.Profiles[1].CodAge = "9";
            edit.LANConnectionName = "Sede";
            edit.LANConnectionAddress = "127.0.0.1";
            edit.LANConnectionPort = 4100;
            edit.Save();

            var read = NewConfig();
            // Tuples are compared in profile order; the second profile never had a password set,
            // so it is expected to read back as an empty string.
            Assert.Equal(new[] { ("one", "7", "segreta"), ("one2", "9", "") }, read.Profiles.Select(p => (p.Area, p.CodAge, p.Password)));
            var connection = Assert.Single(read.Connections);
            Assert.Equal(("Sede", "127.0.0.1", 4100), (connection.Name, connection.Address, connection.Port));

            // A profile saved with no agent code and a connection with no address are gone when read back,
            // and with no connection left the demo server stands in.
            edit = new ConfigViewModel(read);
            edit.Profiles[1].CodAge = "";
            edit.LANConnectionAddress = "";
            edit.Save();
            read = NewConfig();
            Assert.Equal("7", Assert.Single(read.Profiles).CodAge);
            Assert.True(Assert.Single(read.Connections).IsDemoServer);
        });
    }
}
