using UnityEngine;
using FistVR;

/// <summary>
/// Plays a random clip after a random delay once a random number of shots, from minShots to
/// maxShots, has been fired with no gap longer than resetTime seconds.
/// </summary>
public class CooldownSound : MonoBehaviour
{
    public ClosedBoltWeapon weapon;
    public AudioClip[] audioClips;
    public float volume = 1.0f;

    // Shot-based random delay configuration
    public int minShots = 5;
    public int maxShots = 10;

    // Delay range in seconds
    public float minDelay = 0.5f;
    public float maxDelay = 2.0f;
    public float resetTime = 1.5f;

    private AudioSource audioSource;
    private float lastShotTime;
    private int shotCounter = 0;
    private int nextShotThreshold;
    private bool lastRoundSpent; // Track previous state of RoundSpent
    private bool isPlayingSound = false; // Flag to track if sound is currently delayed for playback

    void Start()
    {
        if (weapon == null)
        {
            weapon = GetComponent<ClosedBoltWeapon>();
        }
        

        if (weapon == null)
        {
            Debug.LogError("CooldownSound: Weapon reference is missing. Attach this script to a ClosedBoltWeapon.");
            enabled = false;
            return;
        }

        // Ensure AudioSource exists
        audioSource = weapon.gameObject.GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = weapon.gameObject.AddComponent<AudioSource>();
        }

        // Sound will be 3D
        audioSource.spatialBlend = 1.0f; // 3D sound
        audioSource.playOnAwake = false;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic; // Logarithmic rolloff for 3D sound

        lastRoundSpent = weapon.Chamber.IsSpent; // Initialize with the current state of RoundSpent
        SetNewShotThreshold();
    }

    void Update()
    {
        DetectFiring();
    }

    /// <summary>
    /// Detect gunshot firing based on the RoundSpent state changing from false to true.
    /// </summary>
    private void DetectFiring()
    {
        // Check if the round has just been spent, which indicates a shot
        if (weapon.Chamber.IsFull && weapon.Chamber.IsSpent && !lastRoundSpent)
        {
            // Only the change of IsSpent from false to true with a round chambered counts, so a
            // spent round left in the chamber is counted once.
            OnWeaponFired();
        }

        // Update the last round spent state
        lastRoundSpent = weapon.Chamber.IsSpent;
    }

    /// <summary>
    /// Handles firing event and shot counter logic.
    /// </summary>
    private void OnWeaponFired()
    {
        float timeSinceLastShot = Time.time - lastShotTime;

        // A gap longer than resetTime starts a new burst with a fresh threshold.
        if (timeSinceLastShot > resetTime)
        {
            shotCounter = 0;
            SetNewShotThreshold();
        }

        shotCounter++;
        lastShotTime = Time.time;

        // The counter restarts after each trigger. With a threshold of 7, the sound is queued on
        // shot 7 and counting starts again from zero.
        if (shotCounter >= nextShotThreshold)
        {
            // If a clip is still pending or playing, the new coroutine exits at once and this
            // trigger is dropped.
            StartCoroutine(PlaySoundWithDelay()); // Use coroutine for the delayed sound
            shotCounter = 0;
            SetNewShotThreshold();
        }
    }

    /// <summary>
    /// Coroutine to handle the delayed sound playback.
    /// </summary>
    private System.Collections.IEnumerator PlaySoundWithDelay()
    {
        // If a sound is already being delayed, don't trigger another
        if (isPlayingSound)
            yield break;

        isPlayingSound = true;

        // Random delay before playing the sound
        float delay = Random.Range(minDelay, maxDelay);
        yield return new WaitForSeconds(delay);

        // Play a random sound clip
        if (audioClips.Length > 0)
        {
            // The integer overload excludes the upper bound, so the index is always valid.
            int index = UnityEngine.Random.Range(0, audioClips.Length);
            audioSource.clip = audioClips[index];
            audioSource.PlayOneShot(audioSource.clip, volume);

            // Wait for the clip to finish playing before allowing another trigger
            yield return new WaitForSeconds(audioSource.clip.length);
        }

        isPlayingSound = false; // Reset flag after sound finishes
    }

    private void SetNewShotThreshold()
    {
        // The integer Random.Range excludes the max, hence the +1. With 5 and 10 the threshold is
        // 5 to 10 inclusive.
        nextShotThreshold = UnityEngine.Random.Range(minShots, maxShots + 1);
    }
}
