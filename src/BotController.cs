/*
 * Steers one bot each frame through its CharacterController. Before landing it glides toward a
 * random point near the nearest "Town". After landing it collects the nearest "Item" objects until
 * its weapon manager holds a weapon, then targets the nearest other "Player" and shoots when in
 * range and in sight. Update sets speed, builds moveDirection, turns body and spine toward
 * targetPosition, loots, syncs the weapon and animator, then clamps, applies gravity and moves.
 * Flags such as grounded, armed, shooting and stuck carry results into the next frame, and two
 * coroutines time the stuck and strafe choices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BotController : MonoBehaviour
{
    public int skill;
    public BotWeaponManager weaponsManager;
    public BotWeapon currentWeapon;
    public State state;
    public float lookingSpeed;
    public float walkSpeed;
    public float crouchSpeed;
    public float runSpeed;
    public float jumpSpeed;
    public float gravity;
    public float parachuteSpeed;
    public float parachuteGravity;
    /// <summary>
    /// These are the half-extents of the allowed area: x bounds position.x and y bounds position.z,
    /// both symmetric about zero.
    /// </summary>
    public Vector2 limit;
    public Transform spine;
    public Animator animator;
    public LayerMask layerMask;
    float currentSpeed;
    float currentGravity;
    bool grounded;
    CharacterController controller;
    Parachute parachute;
    GameObject[] towns;
    GameObject[] items;
    GameObject[] players;
    GameObject closestTown;
    GameObject closestItem;
    GameObject closestPlayer;
    /// <summary>
    /// Persists across frames, so its y component carries the accumulated fall speed.
    /// </summary>
    Vector3 moveDirection = Vector3.zero;
    Vector3 randomMoveDirection = Vector3.zero;
    /// <summary>
    /// A single aim point used for body and spine rotation, the glide distance check and the sight
    /// ray.
    /// </summary>
    Vector3 targetPosition;
    Bot bot;
    bool geared;
    bool armed;
    bool stuck;
    bool shooting;
    bool canRotateIfStuck = true;
    bool canDirectionIfShooting = true;
    Vector3 stuckRotation;

    void Start()
    {
        controller = GetComponent<CharacterController>();
        bot = GetComponent<Bot>();

        if (GetComponent<Parachute>())
            parachute = GetComponent<Parachute>();

        currentSpeed = walkSpeed;
        currentGravity = gravity;

        // Integer Random.Range excludes 4, so skill is 1 to 3 and lookingSpeed becomes 2, 3 or 4,
        // overwriting the inspector values.
        skill = Random.Range(1, 4);

        if (skill == 1)
            lookingSpeed = 2;
        else if (skill == 2)
            lookingSpeed = 3;
        else if (skill == 3)
            lookingSpeed = 4;

        InvokeRepeating("IsStuck", 1, 1);
    }

    void Update()
    {
        // parachute is read here without a check, so the bot needs a Parachute component.
        if (!parachute.landed)
        {
            currentSpeed = parachuteSpeed;
            currentGravity = parachuteGravity;

            // The drop point is chosen only once, since closestTown stays set. It is an integer
            // offset of -50 to 49 on x and z from the nearest town, with y taken from a downward
            // ray.
            if (closestTown == null)
            {
                closestTown = FindClosestTown();

                Vector3 randPosition = closestTown.transform.position;

                randPosition.x += Random.Range(-50, 50);
                randPosition.z += Random.Range(-50, 50);
                randPosition.y = GetLandingHeightPosition(randPosition);

                targetPosition = randPosition;
            }
        }
        else
        {
            currentGravity = gravity;
        }

        // Speed follows the state set on the previous frame; Jumping has no case and keeps the
        // previous speed. The controller height eases toward 1 when crouching and toward 2
        // otherwise.
        if (grounded)
        {
            if (state == State.Idle)
                currentSpeed = 0;
            else if (state == State.Crouching)
                currentSpeed = crouchSpeed;
            else if (state == State.Walking)
                currentSpeed = walkSpeed;
            else if (state == State.Running)
                currentSpeed = runSpeed;

            if (state == State.Crouching)
                controller.height = Mathf.Lerp(controller.height, 1, Time.deltaTime * 6);
            else
                controller.height = Mathf.Lerp(controller.height, 2, Time.deltaTime * 6);
        }

        if (grounded)
        {
            if (shooting)
            {
                // StartCoroutine runs RandomDirection up to its first yield at once, clearing
                // canDirectionIfShooting. As a result, a new strafe direction is drawn only every
                // 1 to 2 seconds.
                if (canDirectionIfShooting)
                {
                    StartCoroutine(RandomDirection(Random.Range(1f, 2f)));

                    // Normalising with y at -1 keeps a downward part: x and z of 0.5 give about
                    // (0.41, -0.82, 0.41).
                    randomMoveDirection = new Vector3(Random.Range(-1f, 1f), -1f, Random.Range(-1f, 1f)).normalized;
                }

                moveDirection = randomMoveDirection;
                moveDirection *= currentSpeed;
            }
            else
            {
                // Moves along the facing with y fixed at -1 before scaling. This keeps the
                // controller pressed to the ground and resets any built-up fall speed.
                moveDirection = new Vector3(transform.forward.x, -1f, transform.forward.z);
                moveDirection *= currentSpeed;
            }

            // Uses armed from the previous frame. The combat block below can still replace this
            // state with Crouching, Walking or Running by distance.
            if (armed)
            {
                if (currentWeapon.shooting)
                    state = State.Walking;
                else
                    state = State.Running;
            }
            else
                state = State.Running;

            // UnStuck sets stuck before its first yield, so only one escape runs at a time,
            // lasting 1 to 2 seconds.
            if (IsStuck() && !stuck)
                StartCoroutine(UnStuck(Random.Range(1f, 2f)));
        }
        else if (!parachute.landed)
        {
            // Glides forward while the target lies more than 2 units away on the ground plane (x and z).
            if (new Vector3(targetPosition.x - transform.position.x, 0, targetPosition.z - transform.position.z).magnitude > 2)
            {
                // Keeps y so parachuteGravity keeps building the descent while x and z follow the
                // facing.
                moveDirection = new Vector3(transform.forward.x, moveDirection.y, transform.forward.z);
                moveDirection.x *= currentSpeed;
                moveDirection.z *= currentSpeed;
            }
            else
            {
                moveDirection = new Vector3(0, moveDirection.y, 0);
            }
        }
        else
        {
            // Once landed but airborne, the bot falls straight down with no horizontal motion.
            moveDirection = new Vector3(0, moveDirection.y, 0);
        }

        if (!stuck)
        {
            //Body Rotation
            Vector3 direction = (targetPosition - transform.position);
            // Zeroing y limits the body to a yaw turn; the spine below handles pitch.
            direction.y = 0;
            Quaternion targetDirection = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Lerp(transform.rotation, targetDirection, Time.deltaTime * lookingSpeed);

            //Spine Rotation
            Vector3 spineDirection;

            // With a weapon the spine aims from the bullet spawn point, so the barrel rather than
            // the body lines up with the target.
            if (currentWeapon != null)
                spineDirection = (targetPosition - currentWeapon.bulletSpawn.position);
            else
                spineDirection = (targetPosition - transform.position);

            Quaternion spineTargetDirection = Quaternion.LookRotation(spineDirection);
            spine.rotation = Quaternion.Lerp(spine.rotation, spineTargetDirection, Time.deltaTime * lookingSpeed);
        }
        else if(stuck && !shooting)
        {
            // A random yaw of -180 to 179 degrees is drawn once per stuck period, since UnStuck
            // re-enables canRotateIfStuck only when it ends. While the bot is stuck and shooting,
            // neither body nor spine turns.
            if (canRotateIfStuck)
            {
                stuckRotation = new Vector3(0, Random.Range(-180, 180), 0);
                canRotateIfStuck = false;
            }

            Quaternion stuckTargetDirection = Quaternion.Euler(stuckRotation);
            transform.rotation = Quaternion.Lerp(transform.rotation, stuckTargetDirection, Time.deltaTime * lookingSpeed);


            Vector3 spineDirection = (targetPosition - transform.position);
            Quaternion spineTargetDirection = Quaternion.LookRotation(spineDirection);
            spine.rotation = Quaternion.Lerp(spine.rotation, spineTargetDirection, Time.deltaTime * lookingSpeed);
        }

        // Looting runs until a weapon is held. With no "Item"-tagged object left, the bot keeps
        // its last target.
        if (parachute.landed && !armed && !shooting)
        {
            FindClosestItem();

            if (closestItem != null)
                targetPosition = closestItem.transform.position;

            // Items within 3 units are taken. Gear is equipped by name through PickupGear, weapons
            // go into the weapon manager with the magazine and spare counts from WeaponItem, and
            // any other type is only removed.
            if (closestItem != null && Vector3.Distance(transform.position, closestItem.transform.position) < 3)
            {
                Item item = closestItem.GetComponent<Item>();

                if (item.itemType == Item.ItemType.Gear)
                {
                    PickupGear(item.itemName);
                    Destroy(closestItem.gameObject);

                    FindClosestItem();

                    targetPosition = closestItem.transform.position;
                }
                else if (item.itemType == Item.ItemType.Weapon)
                {
                    WeaponItem wi = item.GetComponent<WeaponItem>();

                    weaponsManager.AddWeapon(item.itemName, wi.currentMagazine, wi.totalBullets);
                    Destroy(closestItem.gameObject);

                    FindClosestItem();

                    targetPosition = closestItem.transform.position;
                }
                else
                {
                    Destroy(closestItem.gameObject);

                    FindClosestItem();

                    targetPosition = closestItem.transform.position;
                }

                // Destroy is deferred to the end of the frame, so item can still be used here
                // after its object was destroyed above.
                item.PickupInteract();
                FindClosestItem();
                targetPosition = closestItem.transform.position;

            }
        }

        if (weaponsManager != null)
        {
            if (weaponsManager.currentWeapon != null)
            {
                // The current weapon is read from the manager every frame and copied to Bot, so
                // Death drops whatever is held now.
                currentWeapon = weaponsManager.currentWeapon.GetComponent<BotWeapon>();
                bot.currentWeapon = currentWeapon;
                animator.SetLayerWeight(1, 1);

                // The shot animation plays only while shooting with rounds left in the magazine.
                if (currentWeapon.shooting && currentWeapon.currentMagazine > 0)
                    animator.SetBool("Shot", true);
                else
                    animator.SetBool("Shot", false);

                // Of the manager's children, only the one named like the current weapon stays
                // active.
                foreach (Transform weapon in weaponsManager.transform)
                {
                    if (weapon.name == weaponsManager.currentWeapon.name)
                    {
                        weapon.gameObject.SetActive(true);
                    }
                    else
                    {
                        weapon.gameObject.SetActive(false);
                    }
                }
            }
            else
                animator.SetLayerWeight(1, 0);
        }
        else
            animator.SetLayerWeight(1, 0);

        if (armed)
        {
            FindClosestPlayer();
            // The bot excludes itself. With no other player closestPlayer is null, and the bot
            // keeps its target and does not shoot.
            if (closestPlayer != null)
                targetPosition = closestPlayer.transform.position;

            // With no target, dist is infinite, so the range test below fails and shooting stops.
            float dist = closestPlayer != null ? Vector3.Distance(transform.position, closestPlayer.transform.position) : Mathf.Infinity;
            float range = currentWeapon.range;

            if (dist < range && PlayerOnSight())
            {
                // Closer targets give faster states: with range 100, 60 units gives Crouching, 30
                // gives Walking and 20 gives Running.
                if (dist > range / 2)
                    state = State.Crouching;
                else if (dist > range / 4)
                    state = State.Walking;
                else
                    state = State.Running;

                currentWeapon.shooting = true;
                shooting = true;

                FindClosestPlayer();
                targetPosition = closestPlayer.transform.position;
            }
            else
            {
                currentWeapon.shooting = false;
                shooting = false;
            }
        }

        // armed is updated after the combat block, so a new weapon starts combat on the next
        // frame.
        if (weaponsManager.currentWeapon != null)
            armed = true;
        else
            armed = false;

        // geared is true when any of the four armour objects is active.
        if (bot.chestPlate.activeInHierarchy || bot.helmet.activeInHierarchy || bot.heavyChestPlate.activeInHierarchy || bot.heavyHelmet.activeInHierarchy)
            geared = true;
        else
            geared = false;

        Vector3 position = transform.position;
        // With limit (500, 300), x 520 becomes 500 and z -310 becomes -300, while y is untouched.
        position = new Vector3(Mathf.Clamp(position.x, -limit.x, limit.x), position.y, Mathf.Clamp(position.z, -limit.y, limit.y));
        transform.position = position;
        // Gravity builds up in moveDirection.y across frames while airborne. The grounded branch
        // resets y to -currentSpeed, or to part of it while shooting.
        moveDirection.y -= currentGravity * Time.deltaTime;
        // grounded comes from the Below flag of this Move and steers the next frame's branches.
        grounded = (controller.Move(moveDirection * Time.deltaTime) & CollisionFlags.Below) != 0;

        AnimationControl();
    }

    /// <summary>
    /// Compares squared distances, which keeps the order without square roots. Ties keep the first
    /// object found, and no "Town" object returns null.
    /// </summary>
    public GameObject FindClosestTown()
    {
        towns = GameObject.FindGameObjectsWithTag("Town");

        GameObject target = null;

        float distance = Mathf.Infinity;
        Vector3 position = transform.position;

        foreach (GameObject go in towns)
        {
            Vector3 diff = go.transform.position - position;
            float curDistance = diff.sqrMagnitude;

            if (curDistance < distance)
            {
                target = go;
                distance = curDistance;
            }
        }

        return target;
    }

    public void FindClosestItem()
    {
        items = GameObject.FindGameObjectsWithTag("Item");

        GameObject target = null;

        float distance = Mathf.Infinity;
        Vector3 position = transform.position;

        foreach (GameObject go in items)
        {
            Vector3 diff = go.transform.position - position;
            float curDistance = diff.sqrMagnitude;

            if (curDistance < distance)
            {
                target = go;
                distance = curDistance;
            }
        }
        closestItem = target;
    }

    /// <summary>
    /// Same search as FindClosestTown over "Player" objects, skipping this bot's own GameObject.
    /// Leaves closestPlayer null if no other player exists.
    /// </summary>
    public void FindClosestPlayer()
    {
        players = GameObject.FindGameObjectsWithTag("Player");

        GameObject target = null;

        float distance = Mathf.Infinity;
        Vector3 position = transform.position;

        foreach (GameObject go in players)
        {
            Vector3 diff = go.transform.position - position;
            float curDistance = diff.sqrMagnitude;

            if (curDistance < distance && go != this.gameObject)
            {
                target = go;
                distance = curDistance;
            }
        }

        closestPlayer = target;
    }

    /// <summary>
    /// Casts an unlimited ray from the bot's origin toward targetPosition on the weapon's layer
    /// mask. Returns true only when the first hit's root is tagged "Player".
    /// </summary>
    public bool PlayerOnSight()
    {
        RaycastHit hit;
        Vector3 direction = targetPosition - transform.position;

        if (Physics.Raycast(transform.position, direction, out hit, Mathf.Infinity, currentWeapon.layer))
        {
            if (hit.transform.root.tag == "Player")
                return true;

            return false;
        }

        return false;
    }

    /// <summary>
    /// Looks 0.8 units ahead on layerMask. A hit counts as blocking unless it is tagged "Terrain"
    /// or "Ignore Stuck", or its root is a "Player".
    /// </summary>
    public bool IsStuck()
    {
        RaycastHit hit;
        Vector3 direction = transform.forward;

        if (Physics.Raycast(transform.position, direction, out hit, 0.8f, layerMask))
        {
            if (hit.transform.tag != "Terrain" && hit.transform.tag != "Ignore Stuck" && hit.transform.root.tag != "Player")
                return true;

            return false;
        }

        return false;
    }

    IEnumerator UnStuck(float duration)
    {
        stuck = true;

        yield return new WaitForSeconds(duration);

        stuck = false;
        canRotateIfStuck = true;
    }

    IEnumerator RandomDirection(float duration)
    {
        canDirectionIfShooting = false;

        yield return new WaitForSeconds(duration);

        canDirectionIfShooting = true;
    }

    /// <summary>
    /// Casts down from y 1000 at the given x and z on the default layers. Returns the hit height,
    /// or 0 when nothing is hit.
    /// </summary>
    public float GetLandingHeightPosition(Vector3 position)
    {
        RaycastHit hit;

        if (Physics.Raycast(new Vector3(position.x, 1000, position.z), -Vector3.up, out hit, Mathf.Infinity))
            return hit.point.y;
        else
            return 0;
    }

    /// <summary>
    /// Maps state to animator bools. In the non-crouching states, speed under 0.5 clears Run and
    /// Walk so the idle pose shows, and crouching always reports Grounded as true.
    /// </summary>
    public void AnimationControl()
    {
        if (state == State.Crouching)
        {
            animator.SetBool("Run", false);

            animator.SetBool("Crouch", true);

            animator.SetBool("Walk", false);

            if (controller.velocity.magnitude > 0.5f)
                animator.SetBool("Crouch Walk", true);
            else
                animator.SetBool("Crouch Walk", false);
        }
        else
        {
            if (state == State.Idle)
            {
                animator.SetBool("Run", false);

                animator.SetBool("Crouch", false);

                animator.SetBool("Crouch Walk", false);

                animator.SetBool("Walk", false);
            }
            else if (state == State.Walking)
            {
                animator.SetBool("Run", false);

                animator.SetBool("Crouch", false);

                animator.SetBool("Crouch Walk", false);

                animator.SetBool("Walk", true);
            }
            else if (state == State.Running)
            {
                animator.SetBool("Run", true);

                animator.SetBool("Crouch", false);

                animator.SetBool("Crouch Walk", false);

                animator.SetBool("Walk", false);
            }

            if (controller.velocity.magnitude < 0.5 && state != State.Crouching)
            {
                animator.SetBool("Run", false);

                animator.SetBool("Walk", false);
            }
        }

        if (state != State.Crouching)
        {
            if (grounded)
            {
                animator.SetBool("Grounded", true);
            }
            else
                animator.SetBool("Grounded", false);
        }
        else
            animator.SetBool("Grounded", true);
    }

    /// <summary>
    /// Maps gear names to EquipGear indices 0 to 3; any other name equips nothing.
    /// </summary>
    public void PickupGear(string itemName)
    {
        if (itemName == "Chestplate")
            bot.EquipGear(0);
        else if (itemName == "Heavy Chestplate")
            bot.EquipGear(1);
        else if (itemName == "Helmet")
            bot.EquipGear(2);
        else if (itemName == "Heavy Helmet")
            bot.EquipGear(3);
    }

    public enum State
    {
        Idle,
        Walking,
        Running,
        Crouching,
        Jumping
    }

}
