using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a battle: the player's car and the enemies assembled from their designs at the scene's
/// start positions, the HUD, the clock, the winner (the side left standing, or at time-out the
/// side with the larger share of its hit points), and the result: stars and the campaign's reward
/// money for a win. Then it goes back to the Menu. In the TryRun scene it assembles the car being
/// built (the Artifact kept from Build) instead, with no enemies and no clock, and goes back to
/// Build. Online, the cars stand at their places once the coin toss has settled them, the clock,
/// driving and firing start at the time the match owner gives, the opponent's car is built from
/// the data it sent and moved, fired and hurt by what it sends; the match owner decides the winner
/// (none for equal shares at time-out), and medals change by the rating rules.
/// </summary>
public class BattleSceneController : MonoInstance<BattleSceneController>
{
    public float battleTime = 180f;
    public float resultTime = 3f;
    public Canvas hudCanvas;
    public Slider hpSliderPrefab;

    private float remainingTime;
    private bool isFinished;
    private GameObject playerCar;
    private List<GameObject> enemyCars = new List<GameObject>();
    private GameObject artifact;
    private bool isStarted;

    public float RemainingTime
    {
        get { return remainingTime; }
    }

    public bool IsFinished
    {
        get { return isFinished; }
    }

    public GameObject PlayerCar
    {
        get { return playerCar; }
    }

    public List<GameObject> EnemyCars
    {
        get { return enemyCars; }
    }

    protected override void Awake()
    {
        base.Awake();
        remainingTime = battleTime;
    }

    public bool IsTryRun
    {
        get { return artifact != null; }
    }

    void Start()
    {
        BattleSettings settings = BattleSettings.Instance;
        artifact = GameObject.Find("Artifact");
        if (IsTryRun)
        {
            playerCar = CarAssembler.Assemble(artifact, true, false);
            artifact.SetActive(false);
            Place(playerCar, BattleStartPositions.Instance.positions[0]);
            SetupCamera(playerCar.GetComponent<CarManager>());
            return;
        }
        playerCar = MakeCar(settings.playerCarEntity.data, true, settings.isMultiplay, BattleStartPositions.Instance.positions[0]);
        playerCar.name = settings.playerCarEntity.name;
        AddLabel(playerCar, false);

        if (settings.isMultiplay)
        {
            playerCar.GetComponent<CarController>().enabled = false;
            StartCoroutine(StartMultiplay());
        }
        else
        {
            List<Transform> positions = BattleEnemyPositions.Instance.positions;
            for (int i = 0; i < settings.enemyTemplates.Count; i++)
            {
                CarTemplate template = settings.enemyTemplates[i];
                GameObject enemy = MakeCar(template.resource.bytes, false, false, positions[i % positions.Count]);
                enemy.name = template.displayName;
                enemyCars.Add(enemy);
                AddLabel(enemy, true);
            }
        }

        SetupCamera(playerCar.GetComponent<CarManager>());
        UIPlayerHealthBar.Instance.GetComponent<UIHealthValueListener>().Listen(playerCar.GetComponent<DamageManager>());
        if (MapCameraManager.HasInstance)
        {
            MapCameraManager.Instance.Target = playerCar.transform;
        }
        GoogleAnalyticsTracker.TrackAppviewByLevelName(string.Empty);
    }

    void OnEnable()
    {
        MultiplayBattleManager.OnPlayerTransformReceived += HandlePlayerTransformReceived;
        MultiplayBattleManager.OnFinish += HandleFinish;
        MultiplayBattleManager.OnParticipantLeft += HandleParticipantLeft;
        MultiplayBattleManager.OnStartIn += HandleStartIn;
    }

    void OnDisable()
    {
        MultiplayBattleManager.OnPlayerTransformReceived -= HandlePlayerTransformReceived;
        MultiplayBattleManager.OnFinish -= HandleFinish;
        MultiplayBattleManager.OnParticipantLeft -= HandleParticipantLeft;
        MultiplayBattleManager.OnStartIn -= HandleStartIn;
    }

    /// <summary>
    /// Once the coin toss has settled the start places: the opponent's car at its place, handed to
    /// the fake opponent with ours, then ready.
    /// </summary>
    IEnumerator StartMultiplay()
    {
        MultiplayBattleManager battle = MultiplayBattleManager.Instance;
        while (!battle.IsStartPositionsDetermined)
        {
            yield return null;
        }
        List<Transform> positions = BattleStartPositions.Instance.positions;
        Dictionary<string, int> startPositions = battle.StartPositionsByCoinTossNumber;
        Place(playerCar, positions[startPositions[battle.LocalPlayerInfo.PlayerId] % positions.Count]);
        foreach (KeyValuePair<string, byte[]> participant in battle.AllBuildData)
        {
            GameObject opponent = MakeCar(participant.Value, false, true, positions[startPositions[participant.Key] % positions.Count]);
            opponent.name = battle.AllCarNames[participant.Key];
            opponent.GetComponent<MultiplayDamageManager>().PlayerId = participant.Key;
            opponent.AddComponent<MultiplayTransformInterpolation>().IsActive = true;
            opponent.AddComponent<MultiplayBattlePlayerStatusObserver>().IsActive = true;
            enemyCars.Add(opponent);
            AddLabel(opponent, true);
            MultiplayBattlePlayer_Fake fake = MultiplayManager.Instance.Opponent;
            if (fake != null && fake.PlayerId == participant.Key)
            {
                fake.PlayerTransform = opponent.transform;
                fake.LocalPlayerTransform = playerCar.transform;
            }
        }
        battle.SendReady();
    }

    /// <summary>
    /// The clock, driving and firing start at the time the match owner gives, on the shared clock.
    /// </summary>
    void HandleStartIn(long startTimeTicks)
    {
        long wait = startTimeTicks - MultiplayBattleManager.Instance.CommonDateTime.Ticks;
        StartCoroutine(StartBattle(Mathf.Max(wait / (float)System.TimeSpan.TicksPerSecond, 0f)));
    }

    IEnumerator StartBattle(float wait)
    {
        yield return new WaitForSeconds(wait);
        isStarted = true;
        playerCar.GetComponent<CarController>().enabled = true;
    }

    GameObject Opponent(string playerId)
    {
        return enemyCars.Find(e => e.GetComponent<MultiplayDamageManager>().PlayerId == playerId);
    }

    void HandlePlayerTransformReceived(string playerId, MultiplayBattleManager.PlayerTransform received)
    {
        GameObject opponent = Opponent(playerId);
        if (opponent == null)
        {
            return;
        }
        opponent.GetComponent<MultiplayTransformInterpolation>().SetTransformValueWithInput(received.position, received.rotation, received.velocity, received.angularVelocity, received.inputAxis, received.timestamp);
        opponent.GetComponent<MultiplayBattlePlayerStatusObserver>().NotifyStatus((MultiplayBattleManager.PlayerStatus)received.status, received.timestamp);
        opponent.GetComponent<MultiplayDamageManager>().ChangeHP(received.hp, received.timestamp);
    }

    void UpdateMultiplay()
    {
        MultiplayBattleManager battle = MultiplayBattleManager.Instance;
        PlayerCarController controller = playerCar.GetComponent<PlayerCarController>();
        int status = (int)MultiplayBattleManager.PlayerStatus.None;
        if (controller.IsFiringMachinegun) status |= (int)MultiplayBattleManager.PlayerStatus.FiringMachinegun;
        if (controller.IsFiringRocket) status |= (int)MultiplayBattleManager.PlayerStatus.FiringRocket;
        battle.SendPlayerTransform(playerCar.transform, new Vector2(controller.steer, controller.throttle), status, playerCar.GetComponent<DamageManager>().HP);

        if (!battle.IfMatchOwnerIsLocalPlayer())
        {
            return;
        }
        bool playerDead = playerCar.GetComponent<DamageManager>().IsDead;
        bool opponentsDead = enemyCars.TrueForAll(e => e.GetComponent<DamageManager>().IsDead);
        if (playerDead || opponentsDead || remainingTime <= 0f)
        {
            string winner = playerDead ? enemyCars[0].GetComponent<MultiplayDamageManager>().PlayerId
                : opponentsDead ? battle.LocalPlayerInfo.PlayerId : GetWinnerPlayerId();
            battle.SendFinish(winner);
            HandleFinish(winner);
        }
    }

    /// <summary>
    /// The match's end: medals up or down by the rating rules (none in a no-reward room), the
    /// totals counted, then the room is left.
    /// </summary>
    void HandleFinish(string winnerPlayerId)
    {
        if (isFinished)
        {
            return;
        }
        isFinished = true;
        MultiplayBattleManager battle = MultiplayBattleManager.Instance;
        StatsDataManager stats = StatsDataManager.Instance;
        bool isWin = winnerPlayerId == battle.LocalPlayerInfo.PlayerId;
        bool isDraw = string.IsNullOrEmpty(winnerPlayerId);
        int rating = stats.GetOnlineMedal();
        int opponentRating = battle.AllRatings.Count > 0 ? battle.AllRatings.Values.Max() : rating;
        if (!BattleSettings.Instance.IsFreeRoom)
        {
            if (isWin)
            {
                stats.IncreaseMedal(stats.CalculateWinRating(rating, opponentRating));
            }
            else if (isDraw)
            {
                stats.IncreaseMedal(stats.CalculateDrawRating(rating, opponentRating));
            }
            else
            {
                stats.DecreaseMedal(stats.CalculateLoseRating(rating, opponentRating));
            }
        }
        stats.IncreaseTotalBattle();
        if (isWin)
        {
            stats.IncreaseTotalWins();
        }
        AudioManager.Instance.Play(isWin ? "Win" : "Lose");
        Debug.Log(isWin ? "Battle won" : isDraw ? "Battle drawn" : "Battle lost");
        StartCoroutine(GoToMenu());
    }

    /// <summary>
    /// An opponent that leaves gives the win to our car if it still stands, else keeps it.
    /// </summary>
    void HandleParticipantLeft(string playerId)
    {
        if (!isFinished && Opponent(playerId) != null)
        {
            HandleFinish(playerCar.GetComponent<DamageManager>().IsDead ? playerId : MultiplayBattleManager.Instance.LocalPlayerInfo.PlayerId);
        }
    }

    /// <summary>
    /// A car assembled from its saved design, standing at the given place.
    /// </summary>
    public GameObject MakeCar(byte[] data, bool isPlayable, bool isMultiplay, Transform position)
    {
        GameObject blocks = new GameObject("Blocks");
        BlockStore.MakeObject(BlockStore.DeserializeWithDecomporessionFromByteArray(data), blocks.transform, BlockSet.Instance);
        GameObject car = CarAssembler.Assemble(blocks, isPlayable, isMultiplay);
        DestroyImmediate(blocks);
        Place(car, position);
        return car;
    }

    void Place(GameObject car, Transform position)
    {
        car.transform.position = position.position - Vector3.up * car.GetComponent<CarManager>().heightUnder;
        car.transform.rotation = position.rotation;
    }

    /// <summary>
    /// The car's name over it on the HUD, with its hit points for an enemy.
    /// </summary>
    void AddLabel(GameObject car, bool withHP)
    {
        GameObject label = new GameObject(car.name + " Label", typeof(RectTransform), typeof(Text), typeof(UIFollowObject));
        label.transform.SetParent(hudCanvas.transform, false);
        label.GetComponent<Text>().text = car.name;
        label.GetComponent<UIFollowObject>().objectToFollow = car.GetComponent<CarManager>().centerOfCar;
        if (withHP)
        {
            Slider hp = Instantiate(hpSliderPrefab);
            hp.name = car.name + " HP";
            hp.transform.SetParent(label.transform, false);
            hp.GetComponent<UIHealthValueListener>().Listen(car.GetComponent<DamageManager>());
        }
    }

    /// <summary>
    /// Leaves the try-run for Build, with the car being built.
    /// </summary>
    public void HandleBackButtonClicked()
    {
        if (!IsTryRun)
        {
            return;
        }
        AudioManager.Instance.Play("Click");
        artifact.SetActive(true);
        UILoadingManager.Instance.Show();
        Application.LoadLevel("Build");
    }

    void SetupCamera(CarManager manager)
    {
        float distance = Mathf.Clamp(manager.size.magnitude / 2f + 4f, 1f, 20f);
        float height = Mathf.Clamp((manager.centerOfCar.position.y + manager.size.y) / 2f, 1.2f, 7f);
        CarSmoothFollow smoothFollow = Camera.main.GetComponent<CarSmoothFollow>();
        if (smoothFollow)
        {
            smoothFollow.distance = distance;
            smoothFollow.height = height;
            smoothFollow.target = manager.centerOfCar;
            smoothFollow.parentRigidbody = manager.GetComponent<Rigidbody>();
        }
        FollowOrbit followOrbit = Camera.main.GetComponent<FollowOrbit>();
        if (followOrbit)
        {
            followOrbit.target = manager.centerOfCar;
            followOrbit.distance = distance;
            followOrbit.distanceMin = distance / 2;
            followOrbit.distanceMax = distance * 1.5f;
        }
    }

    void Update()
    {
        if (isFinished || playerCar == null || IsTryRun)
        {
            return;
        }
        bool isMultiplay = BattleSettings.Instance.isMultiplay;
        if (isMultiplay && !isStarted)
        {
            return;
        }
        remainingTime = Mathf.Max(remainingTime - Time.deltaTime, 0f);
        if (isMultiplay)
        {
            UpdateMultiplay();
            return;
        }

        bool playerDead = playerCar.GetComponent<DamageManager>().IsDead;
        bool enemiesDead = enemyCars.TrueForAll(e => e.GetComponent<DamageManager>().IsDead);
        if (playerDead || enemiesDead || remainingTime <= 0f)
        {
            Finish(!playerDead && (enemiesDead || PlayerShare() > EnemyShare()));
        }
    }

    float PlayerShare()
    {
        DamageManager damage = playerCar.GetComponent<DamageManager>();
        return damage.MaxHP > 0 ? (float)damage.HP / damage.MaxHP : 0f;
    }

    float EnemyShare()
    {
        int hp = 0, maxHP = 0;
        foreach (GameObject enemy in enemyCars)
        {
            hp += enemy.GetComponent<DamageManager>().HP;
            maxHP += enemy.GetComponent<DamageManager>().MaxHP;
        }
        return maxHP > 0 ? (float)hp / maxHP : 0f;
    }

    /// <summary>
    /// Online, at time-out: the player whose car kept the larger share of its hit points; no one
    /// (an empty id) for equal shares, a draw.
    /// </summary>
    public string GetWinnerPlayerId()
    {
        MultiplayBattleManager battle = MultiplayBattleManager.Instance;
        MultiplayBattlePlayer_Fake opponent = MultiplayManager.Instance.Opponent;
        DamageManager other = opponent != null && opponent.PlayerTransform != null ? opponent.PlayerTransform.GetComponent<DamageManager>() : null;
        float otherShare = other != null && other.MaxHP > 0 ? (float)other.HP / other.MaxHP : 0f;
        float share = PlayerShare();
        if (opponent == null || share > otherShare)
        {
            return battle.LocalPlayerInfo.PlayerId;
        }
        return share < otherShare ? opponent.PlayerId : string.Empty;
    }

    /// <summary>
    /// A win gives 1 to 3 stars by the hit points left (a third or less, two thirds or less, more)
    /// and the campaign's reward money.
    /// </summary>
    void Finish(bool isWin)
    {
        isFinished = true;
        BattleSettings settings = BattleSettings.Instance;
        if (isWin)
        {
            int stars = Mathf.Clamp(Mathf.CeilToInt(PlayerShare() * 3f), 1, 3);
            BattleResultDataManager.Instance.SetStar(settings.mission, settings.tier, settings.sceneLevel, stars);
            MoneyDataManager.Instance.Increase(RewardMoney(settings));
            AudioManager.Instance.Play("Win");
        }
        else
        {
            AudioManager.Instance.Play("Lose");
        }
        Debug.Log(isWin ? "Battle won" : "Battle lost");
        StartCoroutine(GoToMenu());
    }

    long RewardMoney(BattleSettings settings)
    {
        var campaigns = BattleCampaignSettings.Instance.campaigns;
        return campaigns != null && settings.sceneLevel >= 0 && settings.sceneLevel < campaigns.Count ? campaigns[settings.sceneLevel].rewardMoney : 0;
    }

    IEnumerator GoToMenu()
    {
        yield return new WaitForSeconds(resultTime);
        if (BattleSettings.Instance.isMultiplay)
        {
            MultiplayBattleManager.Instance.ExitRoom();
            MultiplayBattleManager.DestroyInstance();
        }
        UILoadingManager.Instance.Show();
        Application.LoadLevel("Menu");
    }
}
