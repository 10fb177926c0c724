/*
 * Binds every viewer action to the current keyboard and mouse for this scheme and then builds the
 * collision maps. It differs from ShortcutsSketchUP only in using the right mouse button for
 * orbit, pan and zoom and Ctrl as the second zoom modifier. Keyboard.current and Mouse.current
 * must exist when the object is built.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ShortcutsRhino : ShortcutsKeys
{
    public ShortcutsRhino()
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
        // The right button is also used by pan, zoom, lookAround2 and changeSunIntensity, so all
        // five form one collision group.
        orbit = mouse.rightButton;
        panModifire = keyboard.shiftKey;
        pan = mouse.rightButton;
        zoomModifire = keyboard.altKey;
        // Because the two zoom modifiers are different keys here, they fall into separate groups.
        zoomModifire1 = keyboard.ctrlKey;
        zoom = mouse.rightButton;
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
