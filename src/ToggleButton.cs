/*
 * A bumper that, when a ball hits it, toggles a set of physics objects and flips its own image
 * between two states. Start builds the toggle list from the assigned objects: it takes either an
 * object's physics component or every peg of its PegPath, and drops pegs later as they are
 * removed. After a hit, further hits are ignored for minimumTimeBetweenToggles seconds. Any fever
 * mode switches the targets off once and blocks toggling by collision from then on. The toggle
 * state is serialized after the base data.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class ToggleButton : PegglePhysicsComponent {

    //override inspector props
    public float restitution = 1.2f;
    public float rolly = 1.0f;
    public float minimumTimeBetweenToggles = 1.0f;

    public GameObject stateImageDefault;
    public GameObject stateImageAlternate;
    public GameObject[] toggledObjects;
    public GameObject effectPrefab;

    private bool _collisionsAllowed = true;
    /// <summary>
    /// True shows stateImageDefault and false shows stateImageAlternate.
    /// </summary>
    private bool _toggleState = true;

    private System.Collections.Generic.List<PegglePhysicsComponent> _toggleables;

    private bool _feverActive = false;

    private void Start()
    {
        int numGameObjects = toggledObjects.Length;
        _toggleables = new System.Collections.Generic.List<PegglePhysicsComponent>();
        for (int i = 0; i < numGameObjects; i++)
        {
            PegglePhysicsComponent physComponent = toggledObjects[i].GetComponent<PegglePhysicsComponent>();
            if (physComponent != null)
            {
                _toggleables.Add(physComponent);
            }
            else
            {
                // since the object that has been assigned isn't a physics component 
                // let's try getting the PegPath script and add all the peg physics 
                // components into the _toggleables list

                PegPath pegPath = toggledObjects[i].GetComponent<PegPath>();
                if(pegPath != null)
                {
                    var listOfPegs = pegPath.pegs;

                    // loop through the peg path game objects and add their physic components to the list of toggleables 
                    for(int j = 0, jlen = listOfPegs.Count; j < jlen; ++j)
                    {
                        // Null entries in the peg list are skipped.
                        if(listOfPegs[j] != null)
                        {
                            _toggleables.Add(listOfPegs[j].GetComponent<PegglePhysicsComponent>());
                        }
                    }
                }
                else
                {
                    PDebug.LogError("An object in ToggleButton.toggleObjects is neither a physics object nor a peg path, it should be removed");
                }
            }
        }
        
        // Makes the images match the current state before any hit.
        UpdateToggleImageState();
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
        Managers.feverManager.OnFeverModeChanged += OnFeverModeChanged;
    }

    private void OnDestroy()
    {
        Managers.pegManager.OnPegRemoved -= OnPegRemoved;
        Managers.feverManager.OnFeverModeChanged -= OnFeverModeChanged;
    }

    public override PeggleSerializable.SerializableType serializableType
    {
        get
        {
            return PeggleSerializable.SerializableType.ToggleButton;
        }
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        if (_physShape == null)
        {
            PhysShapeCircle circle = world.CreateShape_Circle(false);
            circle.SetUserData(this);
            // The radius is the SphereCollider's world half-width times boardScale, and the
            // collider is disabled right after.
            circle.SetRadius(GetRadius() * Managers.boardManager.boardScale);
            circle.SetRestitution(restitution);
            circle.SetRolly(rolly);
            circle.SetMass(1);
            circle.SetActive(false);

            SphereCollider collider = GetComponent<SphereCollider>();
            collider.enabled = false;

            _physShape = circle;
            circle.SetCollisionForceStrategy(new BumperCollisionForceStrategy());
        }
        else
        {
            world.AddShape(_physShape);
            _physicsDirty = true;
        }
         
        var pos = _transform.position;
        _physShape.SetPos(pos.x, pos.y);
    }


    protected float GetRadius()
    {
        SphereCollider collider = GetComponent<SphereCollider>();
        return collider.bounds.extents.x;
    }

    public override void OnCollision(PhysShape shape)
    {
        // A null shape or one whose user data is not a Ball leaves ball null, so the hit is
        // ignored.
        Ball ball = shape != null ? shape.GetUserData() as Ball : null;
        
        // Fever mode, an active cooldown or a hit that is not a ball all end here with no toggle.
        if (_feverActive || !_collisionsAllowed || ball == null)
        {
            return;
        }
        
        // The cooldown starts before toggling: with minimumTimeBetweenToggles at 1.0, a second hit
        // 0.5 s later is ignored.
        StartCoroutine(DisableCollisionsCoroutine());

        Managers.boardManager.PreventCoinFlip();
        ball.BallAffectedBoard();

        RegisterHit();
    }

    /// <summary>
    /// Toggles every target in the current physics world, flips the button state, refreshes the
    /// images and plays the effect; unlike OnCollision, it makes no fever or cooldown check.
    /// </summary>
    public void RegisterHit()
    {
        int numToggleable = _toggleables.Count;
        PhysWorld world = Managers.physLibManager.GetWorld();

        for (int i = 0; i < numToggleable; i++)
        {
            _toggleables[i].Toggle(world);
        }

        _toggleState = !_toggleState;
        UpdateToggleImageState();

        Managers.effectManager.PlayParticleEffect(effectPrefab, this.transform.position);
    }

    private IEnumerator DisableCollisionsCoroutine()
    {
        _collisionsAllowed = false;
        yield return new WaitForSeconds(minimumTimeBetweenToggles);
        _collisionsAllowed = true;
    }

    private void UpdateToggleImageState()
    {
        stateImageDefault.SetActive(_toggleState);
        stateImageAlternate.SetActive(!_toggleState);
    }

    private void OnPegRemoved(Peg peg)
    {
        // Remove ignores pegs that are not in the list, so every removed peg can be passed in.
        _toggleables.Remove(peg.GetComponent<PegglePhysicsComponent>());
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(_toggleState);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        _toggleState = reader.ReadBoolean();
        UpdateToggleImageState();
    }

    private void OnFeverModeChanged(FeverManager.Mode newMode)
    {
        // Any mode other than None sets _feverActive, and nothing in this class clears it.
        if (newMode != FeverManager.Mode.None)
        {
            _feverActive = true;

            // If the button is already false, the targets are left as they are.
            if (_toggleState)
            {
                _toggleState = false;

                int numToggleable = _toggleables.Count;
                PhysWorld world = Managers.physLibManager.GetWorld();

                for (int i = 0; i < numToggleable; i++)
                {
                    _toggleables[i].ForceToggleState(false, world);
                }

                UpdateToggleImageState();
            }
        }
    }
}
