/*
 * Drives a crosshair image as a health indicator for the focused player. The fill eases toward
 * health/100, and the tint, set through ColorLerp, flashes when health jumps. Player stats are
 * picked up when the game enters ClientPlaying; until then, health reads as 1.
 */
using UnityEngine.UI;
using UnityEngine;

public class HealthCrosshair : HurtMonoBehavior
{
    private ColorLerp _healthColorLerp;
    private Image _healthImage;
    private EntityStats _playerStats;

    private float _health
    {
        get
        {
            if (!_playerStats) return 1.0f;
            return _playerStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Health).GetValue(true);
        }
    }

    public Color PassiveColor;
    public Color ChangingColor;
    public Color AlertColor;

    public float ShowHealthDelta = 5.0f;
    public float DangerZone = 25.0f;
    private float lastHealth = 0.0f;

    private void OnStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPlaying)
        {
            _playerStats = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<EntityStats>();
        }
    }

    private void OnEnable()
    {
        var gm = Singleton<GameManager>.Instance;
        gm.OnGameStateChange += OnStateChange;
    }

    private void OnDisable()
    {
    }

    private float _timeToPop = 0.0f;
    // Use this for initialization
    void Start()
    {
        _healthImage = GetComponent<Image>();
        _healthColorLerp = GetComponent<ColorLerp>();
        // The starting target is translucent white, and Update replaces it from the first frame.
        _healthColorLerp.TargetColor = new Color(1.0f, 1.0f, 1.0f, 0.2f);

    }

    // Update is called once per frame
    void Update()
    {
        var currentHealth = _health;
        // The fill closes 10% of the remaining gap each frame: going from 1.0 toward 0.5, it reads
        // 0.95 on the next frame.
        _healthImage.fillAmount = Mathf.Lerp(_healthImage.fillAmount, currentHealth / 100.0f, 0.1f);

        // A change larger than ShowHealthDelta in one frame, such as 80 to 70 with the default of
        // 5, starts a one-second pop.
        if (Mathf.Abs(lastHealth - currentHealth) > ShowHealthDelta)
            Pop();

        lastHealth = currentHealth;

        var targetColor = _healthColorLerp.TargetColor;
        
        if (_timeToPop > 0)
        {
            // During a pop, health under DangerZone (25 by default) shows AlertColor and anything
            // else shows ChangingColor; after the pop, PassiveColor is used.
            if (currentHealth < DangerZone)
                targetColor = AlertColor;
            else
                targetColor = ChangingColor;

            _timeToPop -= Time.deltaTime;
        }
        else
        {
            targetColor = PassiveColor;
        }

        _healthColorLerp.TargetColor = targetColor;
    }

    public void Pop()
    {
        _timeToPop = 1.0f;
    }
}
