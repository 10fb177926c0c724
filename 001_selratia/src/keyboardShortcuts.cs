/// <summary>
/// Builds keyboard-shortcut help text as Unity rich-text strings, where the &lt;b&gt; tags mark
/// bold section headings. The general, environment and fly-navigation shortcuts are stored once and
/// shared. Each property appends its own orbit-navigation section on every read, so the two results
/// differ only in which mouse button drives orbit, pan and zoom: the middle button in
/// scketupShortcutsString and the right button in rhinoShortcutsString. Neither result is cached;
/// both are rebuilt on every read.
/// </summary>
public class keyboardShortcuts{
    private static string commonShortcutsString = 
@"<b>General Shortcuts</b>
Ctrl + Space / Ctrl + O : Opens a .vrscene file
Ctrl + Backspace / Ctrl + N : Clears the scene
Tab : Changes the camera navigation mode
C : Resets the camera
F12 : Shows or hides the toolbar
Z: Activates the Measurement tool; Esc: Deactivates it

<b>Environment Controls</b>
X + Mouse Left : Moves the Sun; Up / Down - Altitude; Left / Right - Azimuth
X + Mouse Right : Up / Down - Changes the sun intensity
X + Mouse Middle : Up / Down - Changes the exposure compensation value
F5 : 	Resets the Sun position and lighting changes to match the original scene state

<b>Fly Navigation Mode</b>
W/↑, A/←, S/↓, D/→ : Move around
Mouse Left / Mouse Right / Mouse Middle : Look Around
Q/PgDn, E/PgUp : Move up or down
Space : Temporarely increases the movement speed
Ctrl + '+' : Increases the movement speed
Ctrl + '-' : Decreases the movement speed

";
    public static string scketupShortcutsString{
        get{
            string orbitString = 
@"<b>Orbit Navigation Mode</b>
Mouse Middle : Orbit
Shift + Mouse Middle : Pan
Alt + Mouse Middle / Mouse Scroll : Zoom
";
            return commonShortcutsString + orbitString;
        }
    }
    
    public static string rhinoShortcutsString{
        get{
            string orbitString = 
@"<b>Orbit Navigation Mode</b>
Mouse Right : Orbit
Shift + Mouse Right : Pan
Alt + Mouse Right / Mouse Scroll : Zoom
";
            return commonShortcutsString + orbitString;
        }
    }

}
