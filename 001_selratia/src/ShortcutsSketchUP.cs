/*
 * Binds every viewer action to the current keyboard and mouse for this scheme and then builds the
 * collision maps. The middle mouse button drives orbit, pan and zoom, with Shift for panning and
 * Alt as both zoom modifiers. Keyboard.current and Mouse.current must exist when the object is
 * built, otherwise the first key lookup throws.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ShortcutsSketchUP: ShortcutsKeys
{
    public ShortcutsSketchUP()
    {
        Keyboard keyboard = Keyboard.current;
        Mouse mouse = Mouse.current;

        forward1 = keyboard.wKey;
        backward1 = keyboard.sKey;
        left1 = keyboard.aKey;
        right1 = keyboard.dKey;
        up1 = keyboard.eKey;
        down1 = keyboard.qKey;
        forward2 = keyboard.upArrowKey;
        backward2 = keyboard.downArrowKey;
        left2 = keyboard.leftArrowKey;
        right2 = keyboard.rightArrowKey;
        up2 = keyboard.pageUpKey;
        down2 = keyboard.pageDownKey;
        changeFlyMode = keyboard.tabKey;
        resetEnvironment = keyboard.f5Key;
        // Orbit, pan, zoom, lookAround1 and changeSunIndirectIntensity all share this button, so
        // initMaps puts them in one collision group.
        orbit = mouse.middleButton;
        panModifire = keyboard.shiftKey;
        pan = mouse.middleButton;
        zoomModifire = keyboard.altKey;
        zoomModifire1 = keyboard.altKey;
        zoom = mouse.middleButton;
        lookAround = mouse.leftButton;
        lookAround1 = mouse.middleButton;
        lookAround2 = mouse.rightButton;
        increaseSpeedWhileFly = keyboard.spaceKey;
        increaseSpeed = keyboard.equalsKey;
        decreaseSpeed = keyboard.minusKey;
        changeSunModifirekey = keyboard.xKey;
        changeSunDirection = mouse.leftButton;
        changeSunIntensity = mouse.rightButton;
        changeSunIndirectIntensity = mouse.middleButton;
        // This shares E with up1, and loadScene2 below shares Space with increaseSpeedWhileFly.
        manualUpdateIndirectLight = keyboard.eKey;
        loadScene1 = keyboard.oKey;
        loadScene2 = keyboard.spaceKey;
        clearScene1 = keyboard.nKey;
        clearScene2 = keyboard.backspaceKey;
        resetCamera = keyboard.cKey;
        hideUI = keyboard.f12Key;
        measurementTool = keyboard.zKey;
        measurementToolPointSelection = mouse.leftButton;

        // initMaps must come last, once every property holds a control.
        initMaps();
    }
}
