/*
 * Event sound ids (SoundManager.PlayEventSound) used by the expedition room screens.
 */
public class SoundEvent
{
    public const int BTN_CLICK = 1;
    public const int BUZZ = 9;
}
