/*
 * Defines the fixed set of build teams, each carrying Apple account identifiers and a splash
 * screen, and turns one team plus the selected application into fastlane configuration files.
 * LoadApplication waits for ApplicationController to resolve the selected application. It then
 * writes a Fastfile describing an iOS beta lane and an Appfile holding the app identifier and the
 * team's Apple ids, both under a fastlane folder. FindBuildTeam and GetDictionary look teams up by
 * name, and SplashScreenTeam pairs each team with splash image paths and a background colour.
 */
using AlreNor.Services.DevTools;
using RSG;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System;

namespace AlreNor.Services.GamingCloud
{
    public class BuildTeam
    {
        /// <summary>
        /// Teams are created only here, through the private constructor, so orderedList holds the
        /// whole set.
        /// </summary>
        private static readonly BuildTeam IxsaVio = new BuildTeam("Robin Sample", "robin.sample@mail.example", "ITC_TEAM_ID_1", "TEAM_ID_1", SplashScreenTeam.IxsaVio);
        private static readonly BuildTeam CalmeRia = new BuildTeam("Casey Example", "casey.example@mail.example", "ITC_TEAM_ID_2", "TEAM_ID_2", SplashScreenTeam.CalmeRia);
        private static readonly BuildTeam PeldeLix = new BuildTeam("PeldeLix", "builds@studio.example", "ITC_TEAM_ID_3", "TEAM_ID_3", SplashScreenTeam.PeldeLix);
        /// <summary>
        /// List order is the order in which GetDictionary and FindBuildTeam walk the teams.
        /// </summary>
        public static readonly List<BuildTeam> orderedList = new List<BuildTeam>() {
            IxsaVio,
            CalmeRia,
            PeldeLix
        };

        /// <summary>
        /// These are relative paths, resolved against the process's current working directory.
        /// </summary>
        private static string AppFilePath = "fastlane/Appfile";
        private static string FastFilePath = "fastlane/Fastfile";
        private static string FastFileDir = "fastlane";

        private BuildTeam (string name, string appleId, string itcTeamId, string teamId, SplashScreenTeam splashScreen)
        {
            this.AppleId = appleId;
            this.ItcTeamId = itcTeamId;
            this.TeamId = teamId;
            this.Name = name;
            this.SplashScreen = splashScreen;
        }

        public string AppleId { get; private set; }
        public string ItcTeamId { get; private set; }
        public string TeamId { get; private set; }
        public string Name { get; private set; }
        public SplashScreenTeam SplashScreen { get; private set; }

        public static BuildTeam FindBuildTeam(string name)
        {
            foreach (BuildTeam team in orderedList)
            {
                // This is an exact, case-sensitive match; a null or unknown name falls through to
                // return null.
                if (String.Equals(name, team.Name))
                    return team;
            }
            return null;
        }

        public static Dictionary<string, string> GetDictionary()
        {
            Dictionary<string, string> dico = new Dictionary<string, string>();

            foreach (BuildTeam team in orderedList)
            {
                // Name serves as both key and value; Add throws if two teams share a name.
                dico.Add(team.Name, team.Name);
            }
            return dico;
        }

        public IPromise<bool> LoadApplication()
        {
            // This reuses ApplicationController's shared selection promise, so once it has
            // resolved, repeated calls do not fetch again.
            return ApplicationController.GetSelectedApplication()
                 .Then(application =>
                 {
                     CreateFastLaneFiles(application);
                     return true;
                 }).Catch(err =>
                 {
                     // Any failure, whether loading the application or writing the files, resolves
                     // to false instead of rejecting.
                     return false;
                 });
        }

        private void CreateFastLaneFiles(Application application)
        {
            // The folder is created first because WriteAllText does not create missing
            // directories.
            if (!Directory.Exists(FastFileDir))
            {
                Directory.CreateDirectory(FastFileDir);
            }
            CreateFastFile(application.Name);
            // The Appfile's app_identifier is taken from AndroidAppId.
            CreateAppFile(application.AndroidAppId);
        }

        private void CreateFastFile(string appName)
        {
            var sb = new StringBuilder();
            // The lane creates the app record, enables automatic signing on the Xcode project
            // under Builds/iOS, fetches certificates and a provisioning profile, builds the
            // Unity-iPhone scheme and uploads to TestFlight without waiting for build processing.
            sb.AppendLine("default_platform(:ios)")
            .AppendLine(string.Empty)
            .AppendLine("platform :ios do")
            .AppendLine("\tlane :beta do")
            .AppendLine("\t\tproduce(")
            .AppendFormat("\t\t\tapp_name: \"{0}\"\n", appName)
            .AppendLine("\t\t)")
            .AppendLine("\t\tenable_automatic_code_signing(")
            .AppendLine("\t\t\tpath: \"./Builds/iOS/Unity-iPhone.xcodeproj\"")
            .AppendLine("\t\t)")
            .AppendLine("\t\tget_certificates")
            .AppendLine("\t\tget_provisioning_profile")
            .AppendLine("\t\tbuild_app(")
            .AppendLine("\t\t\tscheme: \"Unity-iPhone\",")
            .AppendLine("\t\t\tproject: \"./Builds/iOS/Unity-iPhone.xcodeproj\"")
            .AppendLine(")")
            .AppendLine("\t\tupload_to_testflight(")
            .AppendLine("\t\t\tskip_waiting_for_build_processing: true")
            .AppendLine("\t\t)")
            .AppendLine("\tend")
            .AppendLine("end");

            // Overwrites any existing Fastfile.
            System.IO.File.WriteAllText(FastFilePath, sb.ToString());
        }

        private void CreateAppFile(string appId)
        {
            var sb = new StringBuilder();
            // Each value is inserted as given inside Ruby string quotes; AppleId and the team ids
            // come from this team instance.
            sb.AppendFormat("app_identifier(\"{0}\")\n", appId)
            .AppendFormat("apple_id(\"{0}\")\n", AppleId)
            .AppendFormat("itc_team_id(\"{0}\")\n", ItcTeamId)
            .AppendFormat("team_id(\"{0}\")\n", TeamId);

            System.IO.File.WriteAllText(AppFilePath, sb.ToString());
        }
    }

    /// <summary>
    /// Splash screen assets and background colour for a build team; instances exist only as the
    /// static fields below.
    /// </summary>
    public class SplashScreenTeam
    {
        private SplashScreenTeam(string portraitPath, string landscapePath, UnityEngine.Color backgroundColor)
        {
            this.PortraitPath = portraitPath;
            this.LandscapePath = landscapePath;
            this.BackgroundColor = backgroundColor;
        }

        public string PortraitPath { get; private set; }
        public string LandscapePath { get; private set; }
        public UnityEngine.Color BackgroundColor { get; private set; }

        /// <summary>
        /// PeldeLix uses one image for both orientations on a white background.
        /// </summary>
        public static SplashScreenTeam PeldeLix = new SplashScreenTeam("Assets/Shell/Sources/SplashScreens/PeldeLix.png", "Assets/Shell/Sources/SplashScreens/PeldeLix.png", UnityEngine.Color.white);
        public static SplashScreenTeam CalmeRia = new SplashScreenTeam("Assets/Shell/Sources/SplashScreens/CalmeRia_portrait.png", "Assets/Shell/Sources/SplashScreens/CalmeRia_landscape.png", UnityEngine.Color.black);
        /// <summary>
        /// This team reuses the PeldeLix images and background.
        /// </summary>
        public static SplashScreenTeam IxsaVio = new SplashScreenTeam("Assets/Shell/Sources/SplashScreens/PeldeLix.png", "Assets/Shell/Sources/SplashScreens/PeldeLix.png", UnityEngine.Color.white);
    }
}
