/*
 * Drives a side-scrolling runner character through a CharacterController. Each Update reads jump
 * and direction-toggle input from InputManager or Unity's input buttons, picks a velocity for
 * ground, slope, wall or air, applies one of three gravity modes, and moves the controller,
 * splitting long moves into substeps. Holding jump long enough shrinks the collider into a rolling
 * state; releasing it starts unrolling, which completes only once an upward sphere cast finds
 * headroom. Collision callbacks record the last contact point and collider, which later frames use
 * for slope, direction and ceiling checks. Start must run before Update because it caches the
 * controller, layer mask and scales.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class Player : BaseBehaviour
{
    /// <summary>
    /// Standing uses the full collider; rolling uses a collider as tall as its radius with a
    /// half-height sprite; unrolling keeps the small collider until there is room to stand.
    /// </summary>
    private const int ROLL_STATE_STANDING = 0;
    private const int ROLL_STATE_ROLLING = 1;
    private const int ROLL_STATE_UNROLLING = 2;

    public float gravity = 9.81f;
    public float onWallGravity = 6.0f;
    public float floatingGravityModifier = 0.4f;
    public float baseRunSpeed = 5.5f;
    public float jumpSpeed = 6.5f;
    public float wallJumpVerticalSpeed = 4.5f;
    public float wallJumpHorizontalSpeedMultiplier = 1f;
    /// <summary>
    /// Terminal velocities are negative downward speeds; the slope code negates them to cap a
    /// positive sliding speed.
    /// </summary>
    public float terminalVelocity = -15.0f;
    public float terminalVelocityFloating = -6.0f;
    public float terminalVelocityOnWall = -5.0f;
    public float floatingTerminalVelocityForce = 3.0f;
    public float TimeUntilUngrounded = 0.1f;
    public string triggerLayer = "Triggers";

    /// <summary>
    /// Downward push while running on ground, so each Move touches the floor and reports
    /// CollisionFlags.Below, which keeps grounded true.
    /// </summary>
    public float antiBumpFactor = 0.75f;
    public float wallDetectionRayDistance = 0.5f;
    public float buttonTimeToRoll = 0.4f;
    /// <summary>
    /// A frame's displacement longer than this is split into several Move calls of at most about
    /// this length.
    /// </summary>
    public float maxDiscreteMoveDistance = 0.1f;
    /// <summary>
    /// Upper bound on the time used when substepping a long move.
    /// </summary>
    public float maxFrameTime = 0.04f;

    public Transform playerRepresentationTransform;
    public Transform spawnPoint;

    private Vector3 moveVelocity = Vector3.zero;

    private CharacterController controller;
    private Transform _transform;
    private bool wasGrounded = false;
    private bool floatingLocked = false;
    private int onlySolidGeometryLayerMask;
    private float groundRayDistance;
    private float fallStartLevel;
    private bool headedToGoal = true;
    /// <summary>
    /// Horizontal direction, +1 or -1, kept across frames so airborne motion continues the last
    /// ground or wall-jump direction.
    /// </summary>
    private float inputX = 1.0f;
    /// <summary>
    /// Slide direction before and after orthonormalizing; only read by OnDrawGizmos.
    /// </summary>
    private Vector3 greenRay = Vector3.zero;
    private Vector3 magentaRay = Vector3.zero;

    private float speed;
    private Vector3 contactPoint;
    private Collider contactCollider;
    private float slideLimit;
    private bool grounded = false;
    /// <summary>
    /// Last frame's button states, used for press and release edge detection.
    /// </summary>
    private bool jumpWasDown = false;
    private bool directionToggleWasDown = false;
    private RaycastHit hit;
    private RaycastHit hitTemp;
    private InputManager inputManager;
    private int rollState = ROLL_STATE_STANDING;
    /// <summary>
    /// Positive downhill speed along a slope; zero means not sliding, so the next slope contact
    /// seeds it from the fall speed.
    /// </summary>
    private float slidingSpeed = 0;
    private bool onWall = false;
    private Vector3 spriteStandingScale;
    private Vector3 spriteRollingScale;
    private float standingControllerHeight;
    private float rollingControllerHeight;
    public tk2dSprite sprite;
    /// <summary>
    /// Seconds the jump button has been held without release.
    /// </summary>
    private float jumpButtonTime = 0.0f;
    public int toggleDirectionButtonID;
    /// <summary>
    /// Extra length added to the ground ray and to the gizmo outlines.
    /// </summary>
    public float copiedSkinWidth;
    void Awake()
    {
        // Keeps this player across scene loads, so the GameStateManager registration made in Start
        // stays valid.
        DontDestroyOnLoad(gameObject);
    }
    // Use this for initialization
    void Start ()
    {
        _transform = transform;

        // Update reads inputManager every frame, so the scene needs an InputManager.
        inputManager = FindObjectOfType(typeof(InputManager)) as InputManager;
        controller = GetComponent<CharacterController>();
        speed = baseRunSpeed;

        // set up layers
        onlySolidGeometryLayerMask = ~(1 << LayerMask.NameToLayer(triggerLayer));

        // Player should not stand on slopes
        slideLimit = controller.slopeLimit - 0.1f;

        // ground detection ray length
        groundRayDistance = controller.height * 0.5f + copiedSkinWidth;

        // cache the standing and rolling scales
        spriteStandingScale = sprite.scale;
        spriteRollingScale = new Vector3(spriteStandingScale.x, spriteStandingScale.y/2, 1);
        // Rolling height equals the radius; the center is recomputed at height/2 on each change so
        // the bottom stays at the transform position.
        standingControllerHeight = controller.height;
        rollingControllerHeight = controller.radius;
        // Lets GameStateManager call OnStartLevel and OnRestartLevel; OnDestroy unregisters.
        GameStateManager.Instance.RegisterMessageReceiver(this);
    }

    void OnDestroy()
    {
        GameStateManager.Instance.UnregisterMessageReceiver(this);
    }

    public override void OnStartLevel()
    {
        // Only the position is reset; velocity, roll state and direction keep their values.
        _transform.position = spawnPoint.position;
    }

    public override void OnRestartLevel()
    {
        _transform.position = spawnPoint.position;
    }

    void Update()
    {
        // getting input data about jumping, checking edge cases.
        bool jumpIsDown = inputManager.jumpPressed || Input.GetButton("Jump");
        // jumpIsPressed is true only on the first frame down and jumpWasLifted only on the first
        // frame up; for frames down, down, up, the first frame presses, the second does neither,
        // the third lifts.
        bool jumpWasLifted = false;
        bool jumpIsPressed = false;
        if (jumpWasDown)
        {
            if (!jumpIsDown)
                jumpWasLifted = true;

            jumpIsPressed = false;
        }
        else
        {
            jumpWasLifted = false;
            jumpIsPressed = jumpIsDown;
        }
        jumpWasDown = jumpIsDown;

        // With buttonTimeToRoll at 0.4, holding jump about 0.4 s switches a standing player to
        // rolling below.
        if(jumpIsDown)
            jumpButtonTime += Time.deltaTime;
        else
        {
            jumpButtonTime = 0.0f;
        }

        // getting input data about direction change, checking edge cases.
        bool directionToggleIsDown = inputManager.buttonPressed[toggleDirectionButtonID] || Input.GetButton("ToggleDirection");
        // Direction flips only on the press edge, not while the button is held.
        if (!directionToggleWasDown && directionToggleIsDown)
        {
            headedToGoal = !headedToGoal;
        }
        directionToggleWasDown = directionToggleIsDown;


        // code to transition to rolling state
        if (rollState == ROLL_STATE_STANDING && jumpButtonTime >= buttonTimeToRoll)
        {
            rollState = ROLL_STATE_ROLLING;
            sprite.scale = spriteRollingScale;
            controller.height = rollingControllerHeight;
            controller.center = new Vector3(controller.center.x, controller.height/2, 0);
        }

        // rolling up code (from a roll)
        if (rollState == ROLL_STATE_UNROLLING && !Physics.SphereCast(_transform.position + Vector3.up * controller.radius, controller.radius, Vector3.up, out hit, standingControllerHeight - 2 * controller.radius, onlySolidGeometryLayerMask))
        {
            // Reached only when a sphere of controller radius, cast up from the bottom sphere over
            // standingControllerHeight - 2*radius, hits nothing, meaning a standing capsule fits;
            // otherwise the player stays unrolling and retries next frame.
            rollState = ROLL_STATE_STANDING;
            sprite.scale = spriteStandingScale;
            controller.height = standingControllerHeight;
            controller.center = new Vector3(controller.center.x, controller.height / 2, 0);
        }

        // Cleared each frame so the gizmos show only this frame's slide.
        magentaRay = Vector3.zero;
        greenRay = Vector3.zero;
        // grounded comes from the previous frame's Move result.
        if (grounded)
        {
            bool landingOnSlope = false;
            if (Physics.Raycast(_transform.position + controller.center, -Vector3.up, out hit, groundRayDistance, onlySolidGeometryLayerMask))
            {
                // A surface steeper than slideLimit under the center counts as a slope to slide
                // on.
                if (Vector3.Angle(hit.normal, Vector3.up) > slideLimit)
                    landingOnSlope = true;
            }
            // second case to check: the player has slid down and is just got off the slope
            else if (Physics.Raycast(contactPoint + Vector3.up, -Vector3.up, out hit))
            {
                // Fallback ray from one unit above the last contact point, with no layer mask or
                // length limit.
                if (Vector3.Angle(hit.normal, Vector3.up) > slideLimit)
                {
                    // we need to check whether the side ray we would raycast is null
                    // the ray is used to figure out if the player has enough
                    // terrain under him to stand, or may be sliding off an edge.
                    // it is shifted sideways by some amount, and aims downwards.
                    Vector3 centerBottomRay = _transform.position + controller.center;
                    // The side ray is shifted one radius against the horizontal motion (moving
                    // left shifts it right), so it probes under the trailing edge; no ground
                    // there, or steep ground, keeps the slide going.
                    centerBottomRay.x += moveVelocity.x < 0 ? controller.radius : -controller.radius;
                    bool bottomRayHit = Physics.Raycast(centerBottomRay, -Vector3.up, out hitTemp, groundRayDistance, onlySolidGeometryLayerMask);

                    if (!bottomRayHit || Vector3.Angle(hitTemp.normal, Vector3.up) > slideLimit)
                        landingOnSlope = true;
                }
            }
            speed = baseRunSpeed;

            if (landingOnSlope)
            {
                // Sliding starts at the landing fall speed, so moveVelocity.y of -10 gives
                // slidingSpeed 10.
                if (slidingSpeed == 0)
                {
                    slidingSpeed = -moveVelocity.y;
                }

                // And speed it along the sloping walls.
                Vector3 norm = hit.normal;

                // OrthoNormalize removes the normal component and normalizes: normal (0.6, 0.8)
                // starts from (0.6, -0.8), dot -0.28, leaving (0.768, -0.576), normalized to (0.8,
                // -0.6), the downhill direction.
                moveVelocity = new Vector3(norm.x, -norm.y, 0);
                greenRay = moveVelocity;
                Vector3.OrthoNormalize(ref norm, ref moveVelocity);
                magentaRay = moveVelocity;
                // Gravity works differently here, have to do a modified version of it.
                slidingSpeed += onWallGravity * Time.deltaTime;
                // Rolling slides up to -terminalVelocity (15 by default); otherwise the cap is
                // -terminalVelocityOnWall (5).
                if(rollState == ROLL_STATE_ROLLING)
                {
                    if(slidingSpeed > -terminalVelocity)
                    {
                        slidingSpeed = -terminalVelocity;
                    }
                }
                else
                {
                    if(slidingSpeed > -terminalVelocityOnWall)
                    {
                        slidingSpeed = -terminalVelocityOnWall;
                    }
                }
                moveVelocity *= slidingSpeed;
            }
            else 
            {
                slidingSpeed = 0;
                // inputX is +1 when headedToGoal differs from whether the contact collider is
                // tagged "GoalToLeft": heading to goal on an untagged floor gives +1, on a
                // "GoalToLeft" floor gives -1.
                inputX = (headedToGoal != (contactCollider.tag=="GoalToLeft"))?1:-1;
                moveVelocity = new Vector3(inputX, -antiBumpFactor, 0);
                // Converted to world space by the player's rotation and scaled, so the downward
                // push is antiBumpFactor * speed.
                moveVelocity = _transform.TransformDirection(moveVelocity) * speed;
            }
            if (jumpIsPressed)
            {
                if(landingOnSlope)
                {
                    // A slope jump keeps the horizontal sign of the slide direction and replaces
                    // its speed with the run speed times the multiplier.
                    moveVelocity.y = wallJumpVerticalSpeed;
                    //change input direction that opposing of movement
                    inputX = moveVelocity.x < 0 ? -1 : 1;
                    //set horizontal velocity
                    moveVelocity.x = baseRunSpeed * inputX * wallJumpHorizontalSpeedMultiplier;
                }
                else if(rollState == ROLL_STATE_STANDING)
                {
                    // Only a standing player jumps from flat ground; rolling ignores the press.
                    moveVelocity.y = jumpSpeed;
                }
            }
            else if (rollState == ROLL_STATE_STANDING && !wasGrounded && jumpIsDown)
            {
                // Landing from the air while jump is held rolls immediately, without waiting for
                // buttonTimeToRoll.
                rollState = ROLL_STATE_ROLLING;
                sprite.scale = spriteRollingScale;
                controller.height = rollingControllerHeight;
                controller.center = new Vector3(controller.center.x, controller.height / 2, 0);
            }
            wasGrounded = true;
        }
        else
        {
            onWall = false;
            // Vertical speed is carried over from last frame so gravity below integrates it.
            moveVelocity.x = inputX * speed;
            
            moveVelocity = _transform.TransformDirection(moveVelocity);
            if (rollState == ROLL_STATE_STANDING)
            {
                // Wall rays run right then left from the center; if both hit, the right wall wins,
                // and a jump pushes away from the wall that was hit.
                if(Physics.Raycast(_transform.position + controller.center, Vector3.right, out hit, wallDetectionRayDistance, onlySolidGeometryLayerMask))
                {
                    onWall = true;
                    if(jumpIsPressed)
                    {
                        inputX = -1.0f;
                        moveVelocity.y =  wallJumpVerticalSpeed;
                        moveVelocity.x = baseRunSpeed *  -wallJumpHorizontalSpeedMultiplier;
                    }
                }
                else if (Physics.Raycast(_transform.position + controller.center, -Vector3.right, out hit, wallDetectionRayDistance, onlySolidGeometryLayerMask))
                {
                    onWall = true;
                    if(jumpIsPressed)
                    {
                        inputX = 1.0f;
                        moveVelocity.y =  wallJumpVerticalSpeed;
                        moveVelocity.x = baseRunSpeed * wallJumpHorizontalSpeedMultiplier;
                    }
                }
            }

            slidingSpeed = 0;
            wasGrounded = false;
        }

        if (rollState == ROLL_STATE_ROLLING && jumpWasLifted)
        {
            // Unrolling begins on the release edge; standing is restored above once there is
            // headroom.
            rollState = ROLL_STATE_UNROLLING;
        }

        // While rising, the held-jump float gravity is not applied.
        floatingLocked = moveVelocity.y > 0;

        // Wall sliding applies only when not rolling, touching a wall and not rising, and is
        // clamped to terminalVelocityOnWall.
        if (rollState != ROLL_STATE_ROLLING && onWall && moveVelocity.y <= 0)
        {
            moveVelocity.y -= onWallGravity * Time.deltaTime;
            if (moveVelocity.y < terminalVelocityOnWall)
            {
                moveVelocity.y = terminalVelocityOnWall;
            }
        }
        else if (!floatingLocked && jumpIsDown)
        {
            // Floating uses 0.4 of gravity; below terminalVelocityFloating it adds back
            // floatingTerminalVelocityForce instead of clamping, so with defaults the net downward
            // acceleration drops to about 0.92 per second squared.
            moveVelocity.y -= gravity * Time.deltaTime * floatingGravityModifier;
            if (moveVelocity.y < terminalVelocityFloating)
            {
                moveVelocity.y += floatingTerminalVelocityForce * Time.deltaTime;
            }
        }
        else
        {
            moveVelocity.y -= gravity * Time.deltaTime;
            if (moveVelocity.y < terminalVelocity)
            {
                moveVelocity.y = terminalVelocity;
            }
        }
        
        // Upward speed is zeroed for ceilings angled between 180 - `slideLimit` and 180 degrees,
        // a flat ceiling included.
        if ((controller.collisionFlags & CollisionFlags.CollidedAbove) != 0 && moveVelocity.y > 0)
        {
            // Cast below to get contact normal
            Physics.Raycast(contactPoint - Vector3.up, Vector3.up, out hit);
            // The ray runs up from one unit below the contact point, so a ceiling's downward
            // normal gives an angle near 180; with a slope limit of 45 the threshold is 135.1, so
            // flat ceilings stop upward speed.
            float headBumpAngle = Vector3.Angle(hit.normal, Vector3.up);
            if (headBumpAngle > 180 - slideLimit)
            {
                moveVelocity.y = 0;
            }
        }
        Vector3 deltaMove = moveVelocity * Time.deltaTime;
        float distance = deltaMove.magnitude;
        // fix for when slope + fall force causes player to move too far per frame
        if (distance <= maxDiscreteMoveDistance)
        {
            // A short move is done in one call, and grounded comes from its Below flag.
            grounded = (controller.Move(deltaMove) & CollisionFlags.Below) != 0;
        }
        else
        {
            // Example: speed 15 at deltaTime 0.02 moves 0.3, giving 0.3/0.1 + 1 = 4 steps of 0.005
            // s; grounded comes from the last step only, and a frame longer than maxFrameTime
            // moves less than its full distance.
            float time = Time.deltaTime <= maxFrameTime ? Time.deltaTime : maxFrameTime;
            int numberOfIterations = (int)(distance / maxDiscreteMoveDistance) + 1;
            float partialTime = time / numberOfIterations;
            for (int i = 0; i < numberOfIterations; i++)
            {
                grounded = (controller.Move(moveVelocity * partialTime) & CollisionFlags.Below) != 0;
            }
        }

        // The visual object follows the physics body after movement.
        playerRepresentationTransform.position = _transform.position;
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Called for each contact during Move; the last contact of the frame wins.
        contactPoint = hit.point;
        contactCollider = hit.collider;
    }

    void OnTriggerEnter(Collider other)
    {
        // Trigger tags set the run direction, and "Fallzone" restarts the level through
        // GameStateManager.
        if(other.tag.Equals("HTG"))
        {
            headedToGoal = true;
        }
        else if(other.tag.Equals("HFG"))
        {
            headedToGoal = false;
        }
        else if(other.tag.Equals("Fallzone"))
        {
            GameStateManager.Instance.RestartLevel();
        }
    }

    void OnTriggerExit(Collider other)
    {
    }
    void OnDrawGizmos()
    {
        // Refetches the controller because gizmos also draw in the editor before Start, and
        // recomputes the ground ray from the current height, so it shortens while rolling.
        controller = GetComponent<CharacterController>();
        float groundRayDistance = controller.height * 0.5f + copiedSkinWidth;
        Vector3 center = this.transform.position + controller.center;
        Gizmos.color = Color.red;
        Gizmos.DrawLine(center, center - new Vector3(wallDetectionRayDistance, 0, 0));
        Gizmos.DrawLine(center, center + new Vector3(wallDetectionRayDistance, 0, 0));
        Gizmos.color = Color.green;
        Vector3 offset = center + new Vector3(0, -controller.height / 2 + controller.radius, 0);
        Gizmos.DrawLine(offset, offset + greenRay);
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(offset, offset + magentaRay);
        Gizmos.color = Color.blue;
        // The blue spheres and side lines outline the capsule widened by copiedSkinWidth.
        Gizmos.DrawWireSphere(center + new Vector3(0, controller.height / 2 - controller.radius, 0), controller.radius + copiedSkinWidth);
        Gizmos.DrawWireSphere(center + new Vector3(0, -controller.height / 2 + controller.radius, 0), controller.radius + copiedSkinWidth);
        float radius = (controller.radius + copiedSkinWidth);
        float offsetY = controller.height / 2 - controller.radius;
        Vector3 bottomLeft = new Vector3(-radius + center.x, -offsetY + center.y, center.z);
        Vector3 bottomRight = new Vector3(radius + center.x, -offsetY + center.y, center.z);
        Vector3 topRight = new Vector3(radius + center.x, offsetY + center.y, center.z);
        Vector3 topLeft = new Vector3(-radius + center.x, offsetY + center.y, center.z);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topLeft, bottomLeft);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(center, center - new Vector3(0, groundRayDistance, 0));
    }
    
}
