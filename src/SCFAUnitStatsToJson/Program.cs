using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace SCFAUnitStatsToJson
{
    class Program
    {
        static void Main(string[] args)
        {
            // get unit path
            var locPath = Directory.GetCurrentDirectory().Replace(@"UnitStatsToJson", "");

            Console.WriteLine(Path.Combine(locPath, "hook", "units"));

            Console.WriteLine(Directory.GetCurrentDirectory());


            var list = new List<Unit>();

            var directories = Directory.GetDirectories(Path.Combine(locPath, "hook", "units"));
            // Only folders holding a file named after the folder plus "_unit.bp" are read, e.g.
            // units\xyz01\xyz01_unit.bp; other folders are skipped.
            foreach(var dir in directories)
                if (File.Exists(Path.Combine(dir, Path.GetFileName(dir) + "_unit.bp")))
                list.Add(ReadFile(Path.Combine(dir, Path.GetFileName(dir) + "_unit.bp")));


            // Newtonsoft serializes the public fields, so a unit without a Weapon block gets null
            // for Weapons.
            string jsonByString = JsonConvert.SerializeObject(list);

            // StreamWriter overwrites any existing file and throws if the json folder does not
            // exist.
            var file = new StreamWriter(Path.Combine(locPath, "json", "unitdb.json"));
            file.Write(jsonByString);
            file.Close();
        }

        public static Unit ReadFile(string path)
        {
            // Brace depth inside the Weapon table: -1 means outside it, 0 means on its opening
            // line, and 1 marks a weapon entry.
            int curlyOpened = -1;
            bool categories = false;

            var unit = new Unit();
            unit.categories = new List<String>();
            Weapon currentWeapon = null;

            // Takes the file name's second-to-last dot part, e.g. xyz01_unit.bp gives xyz01_unit.
            unit.Code = path.Split(Path.DirectorySeparatorChar)[path.Split(Path.DirectorySeparatorChar).Count() - 1].Split('.')[path.Split(Path.DirectorySeparatorChar)[path.Split(Path.DirectorySeparatorChar).Count() - 1].Split('.').Count() - 2];
            Console.WriteLine(unit.Code);

            var sr = new StreamReader(path);
            string line;

            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();

                // Outside the weapon and category blocks, any line can match a unit key, however
                // deeply it is nested.
                if (curlyOpened < 0 && !categories)
                {
                    if (GetKey(line) == "Weapon")
                    {
                        // Counting the braces on the "Weapon = {" line itself moves the depth from
                        // -1 to 0. Weapons is only created here.
                        curlyOpened += line.Split('{').Count() - 1;
                        curlyOpened -= line.Split('}').Count() - 1;
                        unit.Weapons = new List<Weapon>();
                    }
                    else if (GetKey(line) == "Categories")
                        categories = true;
                    else
                        CheckUnitLine(ref unit, line);
                }
                else if (curlyOpened > -1)
                {
                    // The closing brace of the Weapon table brings the depth back to -1, so the
                    // next line is parsed as a unit line again.
                    curlyOpened += line.Split('{').Count() - 1;
                    curlyOpened -= line.Split('}').Count() - 1;

                    // An opening brace that reaches depth 1 starts a new weapon entry. Deeper
                    // tables inside a weapon raise the depth but add no entry.
                    if (curlyOpened == 1 && line.Contains("{"))
                    {
                        currentWeapon = new Weapon();
                        unit.Weapons.Add(currentWeapon);
                    }

                    CheckWeaponLine(ref currentWeapon, line);

                }
                else if (categories)
                {
                    // The category list ends at the first line containing "}". Each line before it
                    // becomes one entry, e.g. "'MOBILE'," gives MOBILE.
                    if (line.Contains("}"))
                        categories = false;
                    else
                        unit.categories.Add(line.Replace(",", "").Replace("'", "").Trim());
                }
                    

            }

            return unit;
        }

        public static string GetKey(string line)
        {
            return line.Split('=')[0].Trim();
        }

        public static string GetValue(string line)
        {
            // For "Damage = 12.5," this keeps the text between '=' and the first comma, giving
            // "12.5".
            var v = line.Split('=')[1].Trim().Split(',')[0];
            v = v.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
            return v;
        }

        /// <summary>
        /// Key matches are exact and ignore depth, so a matching key anywhere in a weapon entry
        /// sets that field, and a later match overwrites an earlier one.
        /// </summary>
        public static void CheckWeaponLine(ref Weapon weapon, string line)
        {
            if (GetKey(line) == "DisplayName")            
                weapon.Name = GetValue(line);
            

            if (GetKey(line) == "Damage")            
                weapon.Damage = Convert.ToDouble(GetValue(line));
            

            if (GetKey(line) == "DamageRadius")            
                weapon.DamageRadius = Convert.ToDouble(GetValue(line));
            

            if (GetKey(line) == "MaxRadius")            
                weapon.MaxRadius = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "RateOfFire")            
                weapon.RateOfFire = Convert.ToDouble(GetValue(line));
            
        }

        public static void CheckUnitLine(ref Unit unit, string line)
        {
            if (GetKey(line) == "MaxHealth")            
                unit.HP = Convert.ToDouble(GetValue(line));
            

            if (GetKey(line) == "RegenRate")            
                unit.RegenRate = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "ShieldMaxHealth")            
                unit.ShieldHP = Convert.ToDouble(GetValue(line));
            

            if (GetKey(line) == "FlatReduction")            
                unit.ShieldFlatReduction = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "ShieldRegenRate")            
                unit.ShieldRegenRate = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "BuildCostEnergy")            
                unit.Energy = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "BuildCostMass")            
                unit.Mass = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "BuildRate")            
                unit.BuildRate = Convert.ToDouble(GetValue(line));
            

            if(GetKey(line) == "BuildTime")            
                unit.Buildtime = Convert.ToDouble(GetValue(line));

            if (GetKey(line) == "UnitName")
                unit.Name = GetValue(line);

            if (GetKey(line) == "VisionRadius")
                unit.VisionRadius = Convert.ToDouble(GetValue(line));
            if (GetKey(line) == "MaxSpeed")
                unit.MaxSpeed = Convert.ToDouble(GetValue(line));
            if (GetKey(line) == "TurnRate")
                unit.TurnRate = Convert.ToDouble(GetValue(line));
            if (GetKey(line) == "RadarRadius")
                unit.RadarRadius = Convert.ToDouble(GetValue(line));
            if (GetKey(line) == "OmniRadius")
                unit.OmniRadius = Convert.ToDouble(GetValue(line));
        }
    }

    /// <summary>
    /// Numeric fields stay 0 when their key never appears in the blueprint.
    /// </summary>
    public class Unit
    {
        public String Code = "";
        public String Name = "";

        public double Mass;
        public double Energy;
        public double Buildtime;
        public double BuildRate;

        public double HP;
        public double RegenRate;
        public double ShieldHP;
        public double ShieldFlatReduction;
        public double ShieldRegenRate;

        public double VisionRadius;
        public double RadarRadius;
        public double OmniRadius;

        public double MaxSpeed;
        public double TurnRate;

        public List<string> categories;
        public List<Weapon> Weapons;
        
    }

    /// <summary>
    /// One entry of a unit's Weapon table, filled by CheckWeaponLine.
    /// </summary>
    public class Weapon
    {
        public String Name;
        public double Damage;
        public double DamageRadius;
        public double MaxRadius;
        public double RateOfFire;


    }
}
