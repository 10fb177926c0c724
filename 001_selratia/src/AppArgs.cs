/*
 * Gathers startup options from the command line and then from environment variables into public
 * fields with defaults. Parse walks the arguments once and lower-cases each name, so options match
 * case-insensitively; an option that takes a value reads the next argument and skips it. Paths are
 * made absolute and checked. A missing required file or directory, a non-png output image or a
 * malformed number throws. Unknown arguments are ignored. Environment variables are read after the
 * loop, so where both set dots or grassComputeShader, the environment wins.
 */
using System;
using UnityEngine;

public class AppArgs
{
	/// <summary>
	/// DOTS entities are used by default; -nodots or VRAY_VISION_NO_DOTS turns this off.
	/// </summary>
	public bool dots = true;

	public bool grassComputeShader = true;

	public string vrayDir;

	public string visionSceneFile;

	public string sceneFile;

	public string ouputImagePath;

	public string settingsFile;

	public selratia.IVec2 resolution;

	/// <summary>
	/// Default port; -port replaces it only with a value from 1 to 65535.
	/// </summary>
	public int port = 54545;

	/// <summary>
	/// -testsinterval accepts 0 to 65535; any other value keeps 10.
	/// </summary>
	public int testsInterval = 10;

	public bool noServer = false;

	public string[] recursiveRenderFiles;

	public string recursiveRenderOutputDir;

	/// <summary>
	/// Set by -outputimage and -recursiverenderdir and cleared by a valid -resolution, so order
	/// matters: "-resolution 800x600 -outputimage a.png" ends true, while the reverse order ends
	/// false.
	/// </summary>
	public bool useSceneResolution = false;

	public bool stayOnTop = false;
	
	/// <summary>
	/// Stays null unless -hostapp is given.
	/// </summary>
	public string hostAppName;

	public bool limitFPS = true;

	public void Parse()
	{
		string[] arguments = System.Environment.GetCommandLineArgs();
		for (int i = 0; i < arguments.Length; i++)
		{
			// Only the option name is lower-cased; values keep their case. Every option that takes
			// a value needs a following argument, or the read at i + 1 throws.
			string argument = arguments[i].ToLower();
			if(argument == "-scenefile")
			{
				// GetFullPath resolves relative paths against the current working directory.
				sceneFile = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (!System.IO.File.Exists(sceneFile))
				{
					throw new System.Exception("Scpecifed scene does not exist: " + sceneFile);
				}
				i++;
				continue;
			}
			if(argument == "-visionscenefile")
            {
				visionSceneFile = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (!System.IO.File.Exists(visionSceneFile))
				{
					throw new System.Exception("Scpecifed scene does not exist: " + visionSceneFile);
				}
				i++;
				continue;
			}
			if (argument == "-vraydir")
			{
				vrayDir = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (!System.IO.Directory.Exists(vrayDir))
				{
					throw new System.Exception("Scpecifed vray directory does not exist: " + vrayDir);
				}
				i++;
				continue;
			}
			if (argument == "-outputimage")
			{
				// Output images default to the scene's resolution unless a later -resolution
				// overrides it.
				useSceneResolution = true;
				ouputImagePath = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (System.IO.Path.GetExtension(ouputImagePath) != ".png")
				{
					throw new System.Exception("Only png output is currently supported. Requested: " + System.IO.Path.GetExtension(ouputImagePath));
				}
				if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(ouputImagePath)))
				{
					throw new System.Exception("Output directory for the specified image output does not exist: " + ouputImagePath);
				}
				i++;
				continue;
			}
			if (argument == "-persistentdir")
			{
				// A missing persistent directory is created rather than rejected, and settings.xml
				// is placed inside it.
				var PersistentDir = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (!System.IO.Directory.Exists(PersistentDir))
				{
					System.IO.Directory.CreateDirectory(PersistentDir);
				}
				settingsFile = PersistentDir + "/settings.xml";
				i++;
				continue;
			}
			if (argument == "-testsinterval")
			{
				// int.Parse throws on non-numeric text; out-of-range numbers are silently ignored.
				int interval = int.Parse(arguments[i + 1]);
				if (interval >= 0 && interval <= 65535)
				{
					testsInterval = interval;
				}
				i++;
				continue;
			}
			if (argument == "-recursiverenderdir")
			{
				var dir = System.IO.Path.GetFullPath(arguments[i + 1]);
				// The render directory's sibling out (created on the first capture) becomes the
				// output directory until a later -recursiverenderoutputdir replaces it; every
				// .vrscene file in all subfolders is listed now, at parse time.
				useSceneResolution = true;
				recursiveRenderOutputDir = System.IO.Path.GetFullPath(dir + "/../out");
				if (!System.IO.Directory.Exists(dir))
                {
					throw new System.Exception("Scpecifed render directory does not exist: " + dir);
				}
				recursiveRenderFiles = System.IO.Directory.GetFiles(dir, "*.vrscene", System.IO.SearchOption.AllDirectories);

				i++;
				continue;
			}
			if (argument == "-recursiverenderoutputdir")
			{
				recursiveRenderOutputDir = System.IO.Path.GetFullPath(arguments[i + 1]);
				if (!System.IO.Directory.Exists(recursiveRenderOutputDir))
				{
					throw new System.Exception("Scpecifed render output directory does not exist: " + recursiveRenderOutputDir);
				}
				i++;
				continue;
			}
			if (argument == "-resolution")
			{
				// "1920X1080" lowercases to "1920x1080" and splits into two parts. Input that does
				// not split into exactly two parts is skipped, but a non-numeric part throws.
				string[] resolutionArg = arguments[i + 1]?.ToLower().Split('x');
				if (resolutionArg != null && resolutionArg.Length == 2)
				{
					resolution.x = int.Parse(resolutionArg[0]);
					resolution.y = int.Parse(resolutionArg[1]);
					useSceneResolution = false;
				}
				i++;
				continue;
			}
			if(argument == "-port")
			{
				int tempPort = int.Parse(arguments[i + 1]);
				if(tempPort > 0 && tempPort <= 65535)
				{
					port = tempPort;
				}
				i++;
				continue;
			}
			//0 is SketchUp
			//any other value is Rhino
			if(argument == "-hostapp")
            {
				// The value must parse as an integer even though only zero versus non-zero
				// matters, so 2 takes the second branch.
				int appid = int.Parse(arguments[i + 1]);
				if(appid == 0)
                {
					hostAppName = "SketchUp";
				}
				else
                {
					hostAppName = "Rhino";
				}
				i++;
				continue;
			}
			// Flags without a value do not advance i.
			if (argument == "-noserver")
			{
				noServer = true;
				continue;
			}
			if(argument == "-stayontop")
            {
				stayOnTop = true;
				continue;
            }
			if (argument == "-dots")
			{
				dots = true;
				continue;
			}
			if (argument == "-nodots")
			{
				dots = false;
				continue;
			}
			if (argument == "-grasscomputeshader")
			{
				// Compared exactly, so any value but "1", including "true", disables it.
				grassComputeShader = arguments[i + 1] == "1";
				i++;
				continue;
			}
            // Help goes to the Unity log; with no continue or return here, parsing and the
            // environment checks still run after the quit request.
            if (argument == "-help")
            {
				UnityEngine.Debug.Log(help);
				Application.Quit();
            }
		}

		// Only the exact string "1" disables DOTS; other values leave the command-line choice
		// alone.
		if(System.Environment.GetEnvironmentVariable("VRAY_VISION_NO_DOTS") == "1")
		{
			dots = false;
		}
		var computeShaderEnvVar = System.Environment.GetEnvironmentVariable("VRAY_VISION_GRASS_COMPUTE_SHADER");
		// Unlike the DOTS variable, this one can also enable the option: when set, "1" turns it on
		// and any other value turns it off.
		if(computeShaderEnvVar != null)
		{
			grassComputeShader = (computeShaderEnvVar == "1");
		}

		// Only "0" turns frame limiting off; limitFPS has no command-line option.
		if (System.Environment.GetEnvironmentVariable("VRAY_VISION_VSYNC") == "0")
		{
			limitFPS = false;
		}

		var binSceneFile = System.Environment.GetEnvironmentVariable("VRAY_VISION_BIN_SCENE_FILE");
		if (binSceneFile != null && binSceneFile != "")
        {
			// Relative paths are taken from Application.dataPath. An existing file overrides any
			// -visionscenefile argument, while a missing one only logs a warning and keeps the
			// earlier value.
			if (!System.IO.Path.IsPathRooted(binSceneFile))
            {
				binSceneFile = UnityEngine.Application.dataPath + "/" + binSceneFile;
			}
			if (System.IO.File.Exists(binSceneFile)) {
				UnityEngine.Debug.Log("Loading binary scene '" + binSceneFile + "'");
				visionSceneFile = binSceneFile;
			}
			else
            {
				UnityEngine.Debug.LogWarning("Binary scene set to '" + binSceneFile + "' but the file does not exist");
            }
		}
	}

	/// <summary>
	/// Printed by -help; option names are shown in mixed case, but Parse matches them
	/// case-insensitively.
	/// </summary>
	private readonly string help = @"
      -help

      -vrayDir          dir   Path to the vray appsdk bin folder

      -sceneFile           path   Load the specifed V-Ray scene on startup
      -visionSceneFile     path   Load the specifed Vision scene on startup
      -outputImage         path   Render to an image and exit
      -persistentDir       path   Directory in which to store persistent data files
      -logFile             path   Override log path

      -recursiveRenderDir       dir    Render all vrscene files in the directory. By default will output to ${dir}/../out/. Override output dir using the -recursiveRenderOutputDir arg.
      -recursiveRenderOutputDir dir    Directory to output recursive rendered vrscene files.

      -resolution          WxH    Sets screen resolution. Also affects output image.
      -noServer                   If specified DR server will not be started
      -port                int    Sets the port to listen for VRay ditributed rendering connections
      -stayOnTop                  If specified on OSX will keep the main window on top of all other windows
      -dots                       If specified will use DOTS entities instead of GameObject (default)
      -nodots                     If specified will not use DOTS entities instead of GameObject
      -grassComputeShader  bool   Enable/Disable generating grass via compute shader(default: 1)
      -hostApp             int    Set host application. 0 for SketcUp, 1 for Rhino. By default use SketcUp.
    ";
}
