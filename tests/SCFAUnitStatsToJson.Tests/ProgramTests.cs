/*
 * Checks the blueprint-to-JSON tool end to end against a fixture mod in the build output. The
 * first test copies that mod to a fresh temp folder, runs the program's entry point with that
 * folder as the current directory, then reads back json/unitdb.json and checks every converted
 * field of both units. The second test reads one blueprint under German and invariant cultures and
 * expects the same decimal value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace SCFAUnitStatsToJson.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Fixture blueprints are read from the "mod" folder under the test output directory and
        /// are never written to.
        /// </summary>
        static readonly string Blueprints = Path.Combine(AppContext.BaseDirectory, "mod");

        [Fact]
        public void MainWritesEveryUnitOfTheModToUnitDb()
        {
            // the temporary folder's path must not hold the name that Main strips
            var mod = Path.Combine(Path.GetTempPath(), "mod" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Blueprints, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(mod, Path.GetRelativePath(Blueprints, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // This unit folder is left empty, and only two codes are expected in the output, so a
            // folder with no blueprint must not add a unit.
            Directory.CreateDirectory(Path.Combine(mod, "hook", "units", "URL0000"));
            Directory.CreateDirectory(Path.Combine(mod, "json"));
            var before = Directory.GetCurrentDirectory();
            try
            {
                // Main resolves its paths against the current directory, which the finally block
                // restores even if Main throws.
                Directory.SetCurrentDirectory(mod);
                // Calls Main by reflection with no arguments.
                typeof(Unit).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }

            var units = JsonConvert.DeserializeObject<List<Unit>>(File.ReadAllText(Path.Combine(mod, "json", "unitdb.json")));
            // The temp copy is deleted before any assertion runs, so a failing assertion does not
            // leave it behind.
            Directory.Delete(mod, true);

            // Codes are sorted so the check does not depend on the order units are written.
            Assert.Equal(new[] { "UAB1101_unit", "UEL0201_unit" }, units.Select(u => u.Code).OrderBy(c => c));
            var tank = units.Single(u => u.Code == "UEL0201_unit");
            Assert.Equal("'Mongoose'", tank.Name);
            Assert.Equal(new double[] { 300, 0.5, 1500, 12, 1600, 360.5, 800 },
                new[] { tank.HP, tank.RegenRate, tank.ShieldHP, tank.ShieldRegenRate, tank.Energy, tank.Mass, tank.Buildtime });
            Assert.Equal(new double[] { 22, 45, 10, 3.3, 90 },
                new[] { tank.VisionRadius, tank.RadarRadius, tank.OmniRadius, tank.MaxSpeed, tank.TurnRate });
            Assert.Equal(new[] { "SELECTABLE", "LAND" }, tank.categories);
            Assert.Equal(2, tank.Weapons.Count);
            var gun = tank.Weapons[0];
            Assert.Equal(("'Gatling Cannon'", 40, 1.5, 25, 2.5), (gun.Name, gun.Damage, gun.DamageRadius, gun.MaxRadius, gun.RateOfFire));
            var launcher = tank.Weapons[1];
            Assert.Equal(("'Grenade Launcher'", 100, 0, 30, 0.25), (launcher.Name, launcher.Damage, launcher.DamageRadius, launcher.MaxRadius, launcher.RateOfFire));

            var generator = units.Single(u => u.Code == "UAB1101_unit");
            Assert.Equal("'Power Generator'", generator.Name);
            Assert.Equal(new double[] { 600, 75, 12.5 }, new[] { generator.HP, generator.Mass, generator.BuildRate });
            Assert.Equal(new[] { "STRUCTURE", "ENERGYPRODUCTION" }, generator.categories);
            // A unit without weapons must come back with a null list, not an empty one.
            Assert.Null(generator.Weapons);
        }

        [Fact]
        public void DecimalsReadTheSameUnderEveryCulture()
        {
            var path = Path.Combine(Blueprints, "hook", "units", "UEL0201", "UEL0201_unit.bp");
            var before = CultureInfo.CurrentCulture;
            try
            {
                // German culture uses a comma as the decimal separator, so 3.3 here shows the
                // parse does not follow the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var german = Program.ReadFile(path);
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                var invariant = Program.ReadFile(path);

                Assert.Equal(3.3, german.MaxSpeed);
                Assert.Equal(3.3, invariant.MaxSpeed);
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }
    }
}
