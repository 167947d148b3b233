/*
 * Drives the player body: Update samples W, Space and the horizontal axis and redraws the run
 * timer, and FixedUpdate turns those cached inputs into rigidbody forces for jumping, walking, a
 * single air dash and faster falling. OnCollisionEnter handles contacts: spikes end the run
 * through Die, and landing on a platform reveals it, raises PlayerScore to its number and asks the
 * LevelGenerator for more platforms. Once Die has frozen the body and shown the game-over panel
 * with a time-weighted score, Dead makes both update loops return at once.
 */
using UnityEngine;
using TMPro;

public class CharecterController : MonoBehaviour
{
    public float JumpForce;
    public float GravityMultiplier;
    public float DashForce;
    public LevelGenerator levelGenerator;
    public int PlayerScore;
    public TextMeshProUGUI Ui_Text;
    public TextMeshProUGUI Ui_Time;
    public TextMeshProUGUI Ui_FinalScore;
    public ParticleSystem WalkDust;
    public RectTransform GameOverPanel;
    public GameObject LookingGlass;
    public float walkSpeedSound;
    public AudioSource JumpSound;
    public AudioSource WalkSound;
    public AudioSource LandSound;
    public AudioSource DashSound;
    /// <summary>
    /// Set only by Die; once true, this script's update loops and FollowPlayer's movement stop.
    /// </summary>
    public bool Dead { get; private set; }

    private Rigidbody _rigidbody;
    private CapsuleCollider _collider;
    private bool _isGrounded;
    /// <summary>
    /// These input fields are written in Update and read in FixedUpdate, so each physics step acts
    /// on the latest sampled input.
    /// </summary>
    private bool _jumpInput;
    private bool _dashInput;
    private float _horizontalAxis;
    /// <summary>
    /// Re-armed on each grounded physics step and cleared by a dash, so only one dash is allowed
    /// per airborne stretch.
    /// </summary>
    private bool _canDash;
    private RaycastHit _hit;
    /// <summary>
    /// Velocity at the end of the last physics step, used by OnCollisionEnter to restore horizontal
    /// speed that a collision took away.
    /// </summary>
    private Vector3 _lastVelocity;
    private float _walkLastPlayed;
    private float _startTime;

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _collider = GetComponent<CapsuleCollider>();
        // A zero sleep threshold keeps the body from sleeping while it stands still, so it keeps
        // responding to the forces added each step.
        _rigidbody.sleepThreshold = 0.0f;
        _rigidbody.WakeUp();
        _isGrounded = false;
        PlayerScore = 0;
        _walkLastPlayed = Time.time;
        _startTime = Time.time;
    }

    private void Update()
    {
        if (Dead)
        {
            return;
        }

        _jumpInput = Input.GetKey(KeyCode.W);
        _horizontalAxis = Input.GetAxis("Horizontal");
        _dashInput = Input.GetKey(KeyCode.Space);
        // Whole seconds since Start; for example 125.7 s truncates to 125 and prints as 02:05.
        System.TimeSpan t = new System.TimeSpan(0, 0, (int)(Time.time - _startTime));
        if(Ui_Time != null){
        Ui_Time.SetText(t.ToString(@"mm\:ss"));}
    }

    private void FixedUpdate()
    {
        if (Dead)
        {
            return;
        }

        // Casts a sphere of the capsule's radius downward from the centre over a quarter of its
        // height, for example 0.5 for height 2; any hit counts as ground.
        _isGrounded = Physics.SphereCast(transform.position, _collider.radius, -transform.up, out _hit, _collider.height/4.0f);
        if (_isGrounded)
        {
            _canDash = true;
            if (_jumpInput)
            {
                _rigidbody.AddForce(transform.up * JumpForce, ForceMode.Impulse);
                // Lifting the body half a unit clears the ground, and clearing _isGrounded makes
                // the rest of this step treat the player as airborne, so walk dust and sound are
                // skipped.
                _rigidbody.MovePosition(transform.position + transform.up * 0.5f);
                _isGrounded = false;
                JumpSound.Play();
            }
        }
        else
        {
            WalkDust.Stop();
        }

        if (Mathf.Abs(_horizontalAxis) > 0.1f)
        {
            if (_isGrounded) {
                WalkDust.Play();
                // Pitch is re-rolled between 0.8 and 1.2 each step, but the clip only restarts
                // once more than walkSpeedSound seconds have passed since it last started.
                WalkSound.pitch = 1 + Random.Range(-0.2f, 0.2f);
                if (Time.time - _walkLastPlayed > walkSpeedSound){
                    WalkSound.Play();
                    _walkLastPlayed = Time.time;
                }
            }
            // Impulses are added only below 8 units per second sideways, which caps the speed the
            // walk input can build.
            if (Mathf.Abs(_rigidbody.velocity.x) < 8.0f)
            {
                _rigidbody.AddForce(Vector3.right * (_horizontalAxis * 1.5f), ForceMode.Impulse);
            }
        }
        else
        {
            // With no input, an impulse of minus the x velocity cancels sideways motion; with a
            // mass of 1 it stops the body outright.
            _rigidbody.AddForce(-_rigidbody.velocity.x, 0, 0, ForceMode.Impulse);
            WalkDust.Stop();
        }

        if (_dashInput && _canDash && !_isGrounded)
        {
            _canDash = false;
            // Dash direction follows the current x velocity; at exactly zero no force is added,
            // yet the dash is still used up and the sound plays.
            if (_rigidbody.velocity.x > 0){
                _rigidbody.AddForce(Vector3.right * DashForce, ForceMode.Impulse);
            }
            else if(_rigidbody.velocity.x < 0){
                _rigidbody.AddForce(-Vector3.right * DashForce, ForceMode.Impulse);
            }
            DashSound.Play();
        }

        // Increase gravity drop
        if (!_isGrounded && _rigidbody.velocity.y < 0)
        {
            // Applied only while airborne and already moving down, so the rise of a jump keeps
            // normal gravity.
            _rigidbody.AddForce(0, -20.0f, 0, ForceMode.Acceleration);
        }
        _lastVelocity = _rigidbody.velocity;
    }

    /// <summary>
    /// Runs on each new contact; the spike and platform tags are handled independently, and the
    /// velocity restore at the end runs for every collision.
    /// </summary>
    private void OnCollisionEnter(Collision other)
    {
        // Die on Spike
        if (other.gameObject.CompareTag("Spike")){
            LevelPlatform platform = other.gameObject.GetComponent<LevelPlatform>();
            if (platform != null){
                platform.Show();
            }

            // Also reveals the LevelPlatform on the spike's grandparent, if there is one.
            Transform spikePlatform = other.gameObject.transform.parent;
            if (spikePlatform != null){
                spikePlatform = spikePlatform.parent;
                if(spikePlatform != null) {
                    platform = spikePlatform.GetComponent<LevelPlatform>();
                    if (platform != null){
                        platform.Show();
                    }
                }
            }
            Die();
        }
        if (other.gameObject.CompareTag("Platform"))
        {
            LevelPlatform platform = other.gameObject.GetComponent<LevelPlatform>();
            platform.Show();
            Vector3 down = -transform.up;
            // A contact counts as a landing when its offset from the player's centre exceeds 0.5
            // units along the down direction; the offset is not normalized, so this is a distance,
            // not an angle.
            foreach (var contact in other.contacts)
            {
                Vector3 toContact = contact.point - transform.position;
                if (Vector3.Dot(down, toContact) > 0.5f)
                {
                    LandSound.Play();
                    // PlayerScore only rises, so touching a lower platform again leaves the score
                    // and its label unchanged.
                    if (platform.PlatformNumber > PlayerScore)
                    {
                        PlayerScore = platform.PlatformNumber;

                        Ui_Text.SetText(platform.PlatformNumber.ToString());
                    }
                }
            }

            if (levelGenerator != null)
            {
                // This runs on every platform contact, not only landings; the generator builds
                // nothing unless the number is close to its newest platform.
                levelGenerator.GenerateNextPlatforms(platform.PlatformNumber);
            }
        }

        // While horizontal input is held, the x velocity from before the hit is restored, so
        // bumping into something keeps sideways momentum.
        if (Mathf.Abs(_horizontalAxis) > 0f)
        {
            _rigidbody.velocity = new Vector3(_lastVelocity.x, _rigidbody.velocity.y, _rigidbody.velocity.z);
        }
    }

    private void Die()
    {
        Dead = true;
        // Kinematic stops physics from moving the body, which freezes it where it died.
        _rigidbody.isKinematic = true;
        GameOverPanel.gameObject.SetActive(true);
        LookingGlass.SetActive(false);

        float individualRunTime = Time.time - _startTime;

        // Height is divided by the fourth root of run time; for example PlayerScore 10 after 16 s
        // gives 10 * 100 / 2 = 500, so faster climbs score more.
        int score = Mathf.FloorToInt(PlayerScore * 100f / (float)System.Math.Pow(individualRunTime, 0.25f));

        WalkDust.Stop();
        Ui_FinalScore.SetText("Score: " + score);

        var manager = FindObjectOfType<ManagerBehaviour>();
        if (manager != null){
            manager.ShowCursor = true;
        }
        
    }
}
