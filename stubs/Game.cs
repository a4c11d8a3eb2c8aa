// Stand-in for the game's own classes that the mod reaches into: a player and its parts, the managers and
// the menus. Each field that the modifiers name is declared here under that name, with a plain non-zero
// start where a modifier multiplies it. There is no physics or combat; Game.SpawnPlayer is the host's
// side and builds a player as the game's prefab would.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public CharacterData data;
    public int playerID;
    public int teamID;
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public WeaponHandler weaponHandler;
    public CharacterStatModifiers stats;
    public Block block;
    public HealthHandler healthHandler;
    public GeneralInput input;
    public PhotonView view;
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isGrounded = true;
    public int currentJumps = 1;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float attackSpeed = 0.3f;
    public float projectileSpeed = 1f;
    public float projectielSimulatonSpeed = 1f;
    public float gravity = 1f;
    public float projectileSize = 1f;
    public float size = 1f;
    public float knockback = 1f;
    public float bodyRecoil = 1f;
    public float damageAfterDistanceMultiplier = 1f;
    public float spread;
    public float slow;
    public float drag;
    public float dragMinSpeed = 1f;
    public float dmgMOnBounce = 1f;
    public float speedMOnBounce = 1f;
    public float percentageDamage;
    public float timeBetweenBullets = 0.1f;
    public float destroyBulletAfter;
    public int reflects;
    public int randomBounces;
    public int numberOfProjectiles = 1;
    public int bursts;
    public bool waveMovement;
    public bool ignoreWalls;
    public bool unblockable;
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    private int currentAmmo = 3;
    public float reloadTimeMultiplier = 1f;
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float movementSpeed = 1f;
    public float jump = 1f;
    public float sizeMultiplier = 1f;
    public float lifeSteal;
    public float secondsToTakeDamageOver;
    public int numberOfJumps = 1;

    private void ConfigureMassAndSize() => transform.localScale = Vector3.one * sizeMultiplier;
}

public class Block : MonoBehaviour
{
    public float cdMultiplier = 1f;
    public float healing;
    public float forceToAddUp;
    public int additionalBlocks;
}

public class Gravity : MonoBehaviour
{
    public float gravityForce = 20f;
}

public class PlayerMovement : MonoBehaviour { }

public class PlayerJump : MonoBehaviour
{
    public float upForce = 10f;
}

public class PlayerVelocity : MonoBehaviour
{
    private Vector2 velocity;
}

public class HealthHandler : MonoBehaviour
{
    public float regeneration;

    /// <summary>Health drops by the damage's length; at 0 the player is dead.</summary>
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        var data = GetComponent<CharacterData>();
        data.health -= damage.magnitude;
        if (data.health > 0f) return;
        data.health = 0f;
        data.dead = true;
    }
}

/// <summary>A player's input, read afresh each frame; only the player on the keyboard reads the keys.</summary>
public class GeneralInput : MonoBehaviour
{
    public Vector3 direction;
    public Vector3 aimDirection;
    public bool jumpWasPressed, jumpIsPressed;
    public bool shootWasPressed, shootIsPressed;
    public bool shieldWasPressed;
    internal bool keyboard;

    private void Update()
    {
        float Axis(KeyCode minus, KeyCode plus) => keyboard ? (Input.GetKey(plus) ? 1f : 0f) - (Input.GetKey(minus) ? 1f : 0f) : 0f;
        direction = new Vector3(Axis(KeyCode.A, KeyCode.D), Axis(KeyCode.S, KeyCode.W), 0f);
        aimDirection = new Vector3(1f, 0f, 0f);
        jumpWasPressed = keyboard && Input.GetKeyDown(KeyCode.Space);
        jumpIsPressed = keyboard && Input.GetKey(KeyCode.Space);
        shootWasPressed = keyboard && Input.GetKeyDown(KeyCode.Mouse0);
        shootIsPressed = keyboard && Input.GetKey(KeyCode.Mouse0);
        shieldWasPressed = keyboard && Input.GetKeyDown(KeyCode.Mouse1);
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    private void Awake() => instance = this;
}

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool isPlaying;
    private void Awake() => instance = this;
}

public class MainMenuHandler : MonoBehaviour
{
    public static MainMenuHandler instance;
    public bool isOpen;
    private void Awake() => instance = this;
}

public class CharacterSelectionMenu : MonoBehaviour { }

public static class Game
{
    /// <summary>
    /// Builds a player as the game's prefab would: its parts on one object, the gun and its ammo on a
    /// child, the art on another, no view (offline); it joins PlayerManager.instance.players.
    /// </summary>
    public static Player SpawnPlayer(int playerID, int teamID, Vector3 position, bool keyboard = false)
    {
        if (PlayerManager.instance == null) new GameObject("PlayerManager").AddComponent<PlayerManager>();
        var go = new GameObject("Player " + playerID);
        go.transform.position = position;
        var player = go.AddComponent<Player>();
        var data = player.data = go.AddComponent<CharacterData>();
        player.playerID = playerID;
        player.teamID = teamID;
        data.player = player;
        data.stats = go.AddComponent<CharacterStatModifiers>();
        data.block = go.AddComponent<Block>();
        data.healthHandler = go.AddComponent<HealthHandler>();
        data.input = go.AddComponent<GeneralInput>();
        data.input.keyboard = keyboard;
        go.AddComponent<Gravity>();
        go.AddComponent<PlayerMovement>();
        go.AddComponent<PlayerJump>();
        go.AddComponent<PlayerVelocity>();
        data.weaponHandler = go.AddComponent<WeaponHandler>();
        var gun = new GameObject("Gun");
        gun.transform.SetParent(go.transform);
        data.weaponHandler.gun = gun.AddComponent<Gun>();
        gun.AddComponent<GunAmmo>();
        var art = new GameObject("Art");
        art.transform.SetParent(go.transform);
        art.AddComponent<SpriteRenderer>();
        PlayerManager.instance.players.Add(player);
        return player;
    }
}
