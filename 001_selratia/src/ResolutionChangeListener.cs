/*
 * Polls the screen size every frame and raises ScreenSizeChangeEvent with the new width and height
 * whenever the size differs from the last one seen. Awake records the starting size, so no event
 * fires for it, and publishes the component as Instance for subscribers.
 */
using UnityEngine;

public class ResolutionChangeListener : MonoBehaviour
{
  public delegate void ScreenSizeChangeEventHandler(int Width, int Height);

  public event ScreenSizeChangeEventHandler ScreenSizeChangeEvent;

  protected virtual void OnScreenSizeChange(int Width, int Height)
  {
    if (ScreenSizeChangeEvent != null) {
      ScreenSizeChangeEvent(Width, Height);
    }
  }

  Vector2 lastScreenSize;

  static ResolutionChangeListener instance;
  public static ResolutionChangeListener Instance => instance;

  void Awake()
  {
    this.lastScreenSize = new Vector2(Screen.width, Screen.height);
    instance = this;
  }

  void Update()
  {
    if (this.lastScreenSize.x != Screen.width || this.lastScreenSize.y != Screen.height) {
      this.lastScreenSize.x = Screen.width;
      this.lastScreenSize.y = Screen.height;

      OnScreenSizeChange(Screen.width, Screen.height);
    }
  }
}
