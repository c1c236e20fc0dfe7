/*
 * Event sound ids (SoundManager.PlayEventSound, the file Sounds/SoundNNN) by their use.
 */
public class EventSource
{
    public const int show_window_3_normal = 3;
    public const int button_sound_check = 28;
    public const int button_sound_back = 29;
}
