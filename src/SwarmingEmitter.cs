using UnityEngine;

[System.Serializable]
public class Flock
{
    public float maxForce;
    public float maxSpeed;

    public float separationWeight;
    public float alignmentWeight;
    public float cohesionWeight;
    public float followWeight;

    public float desiredSeparation;
    public float neighborDistance;

    public float zCoordinate;
    
    public GameObject followTarget;

    public bool restrictTo2d = true;
    
    private System.Collections.Generic.List<Boid> _boids = new System.Collections.Generic.List<Boid>();

    public Vector3 followTargetPosition
    {
        get
        {
            return followTarget.transform.position;
        }
    }

    public System.Collections.Generic.List<Boid> boids
    {
        get
        {
            return _boids;
        }
    }

    public void AddBoid(Vector3 position, Vector3 velocity)
    {
        Boid boid = new Boid(this, position, velocity);

        _boids.Add(boid);
    }

    public void Run(float deltaT)
    {
        foreach (var boid in _boids)
        {
      	    boid.Run( deltaT );
            
            if (restrictTo2d)
            {
                boid.velocity.z = 0;
                boid.location.z = zCoordinate;
            }
        }
    }
}

public class Boid
{
    public Vector3 location;
    public Vector3 velocity;
    private Vector3 acceleration;
    private Flock flock;
    
    public Boid(Flock flock, Vector3 position, Vector3 startVelocity)
    {
        acceleration = new Vector3();
        location = position;
        velocity = startVelocity;

        this.flock = flock;
    }

    public void Run(float deltaT)
    {
        Flock();
        Update( deltaT );
    }
    
    // We accumulate a new acceleration each time based on three rules
    public void Flock()
    {
        System.Collections.Generic.List<Boid> boids = flock.boids; // Passing the entire list of boids to each boid individually
        Vector3 sep = Separate(boids);   // Separation
        Vector3 ali = Align(boids);      // Alignment
        Vector3 coh = Cohesion(boids);   // Cohesion

        Vector3 fl = Follow(flock.followTargetPosition); // Follow a target (arrive)

        // Arbitrarily weight these forces
        sep *= flock.separationWeight;
        ali *= flock.alignmentWeight;
        coh *= flock.cohesionWeight;
        fl *= flock.followWeight;

        // Add the force vectors to acceleration
        var forces = sep + ali + coh + fl;
        ApplyForce(forces);
    }
    
    // Method to update location
    protected void Update(float deltaT)
    {
        // Update velocity
        velocity += deltaT * acceleration;
        // Limit speed
        velocity = Vector3.ClampMagnitude(velocity, flock.maxSpeed);
        location += deltaT * velocity;

        // Reset accelertion to 0 each cycle
        acceleration = new Vector3();
    }

    protected void ApplyForce(Vector3 force)
    {
        // We could add mass here if we want A = F / M
        acceleration += force;
    }
    
    // Steer towards the follow target
    protected Vector3 Follow(Vector3 vec)
    {
        return Seek( vec );
    }

    // go towards target
    protected Vector3 Seek(Vector3 target)
    {
        Vector3 desired = target - location;
        desired.Normalize();
        desired *= flock.maxSpeed;
        Vector3 steer = desired - velocity;
        steer = Vector3.ClampMagnitude( steer, flock.maxForce );

        return steer;
    }
    
    // Separation
    // Method checks for nearby boids and steers away
    protected Vector3 Separate(System.Collections.Generic.List<Boid> boids)
    {
        float desiredseparation = flock.desiredSeparation;
        Vector3 steer = Vector3.zero;
        int count = 0;

        // For every boid in the system, check if it's too close
        foreach (var other in boids)
        {
            float d = (location - other.location).magnitude;
            // If the distance is greater than 0 and less than an arbitrary amount (0 when you are yourself)
            if ((d > 0) && (d < desiredseparation))
            {
                // Calculate vector pointing away from neighbor
                Vector3 diff = (location - other.location).normalized;
                diff /= d;
                steer += diff;
                count++;
            }
        }
        // Average - divide by how many
        if (count > 0)
        {
            steer /= (float)count;
        }

        // As long as the vector is greater than 0
        if (steer.sqrMagnitude > 0)
        {
            // Implement Reynolds: Steering = Desired - Velocity
            steer.Normalize();
            steer *= flock.maxSpeed;
            steer -= velocity;
            steer = Vector3.ClampMagnitude(steer, flock.maxForce);
        }
        return steer;
    }

    // Alignment
    // For every nearby boid in the system, calculate the average velocity
    protected Vector3 Align(System.Collections.Generic.List<Boid> boids)
    {
        float neighbordist = flock.neighborDistance;
        Vector3 sum = Vector3.zero;
        int count = 0;
        foreach (var other in boids)
        {
            float d = (location - other.location).magnitude;
            if ((d > 0) && (d < neighbordist))
            {
                sum += other.velocity;
                count++;
            }
        }
        if (count > 0)
        {
            sum /= (float)count;
            sum.Normalize();
            sum *= flock.maxSpeed;
            Vector3 steer = sum - velocity;
            steer = Vector3.ClampMagnitude(steer, flock.maxForce);
            return steer;
        }
        else
        {
            return Vector3.zero;
        }
    }

    // Cohesion
    // For the average location (i.e. center) of all nearby boids, calculate steering vector towards that location
    protected Vector3 Cohesion(System.Collections.Generic.List<Boid> boids)
    {
        float neighbordist = flock.neighborDistance;
        Vector3 sum = Vector3.zero; // Start with empty vector to accumulate all locations
        int count = 0;
        foreach (var other in boids)
        {
            float d = (location - other.location).magnitude;
            if ((d > 0) && (d < neighbordist))
            {
                sum += other.location; // Add location
                count++;
            }
        }
        if (count > 0)
        {
            sum /= count;
            return Seek(sum);  // Steer towards the location
        }
        else
        {
            return Vector3.zero;
        }
    }
}

public class SwarmingEmitter : MonoBehaviour {
    
    public int flockSize;
    public float startRadius;
    public float velocityScale;

    public GameObject particlePrefab;
    
    public Flock flock = new Flock();
    
    private ParticleSystem particles;
    
    private float flockTime;
    
    private bool _initialized = false;
    
    public void Init()
    {
        _initialized = true;
        
        if (flock.followTarget == null)
        {
            flock.followTarget = gameObject;
        }
        
        for (int i = 0; i < flockSize; i++)
        {
            float angle = Mathf.Lerp(0, 2*Mathf.PI, i * (1.0f/flockSize));
            float x = startRadius*Mathf.Cos(angle);
            float y = startRadius*Mathf.Sin(angle);
            
            Vector3 offset = new Vector3(x, y, flock.zCoordinate);
            
            flock.AddBoid(gameObject.transform.position + offset, 
                velocityScale * offset/startRadius);
        }
        
        if (particles != null)
        {
            particles.Stop();
        }
        GameObject particleObj = (GameObject) Instantiate(particlePrefab);
        
        particles = particleObj.GetComponent<ParticleSystem>();
        
        flockTime = 0.0f;
    }
    
    public void Update () 
    {
        if (!_initialized)
        {
            Init();
        }
        else
        {
            foreach (var boid in flock.boids)
            {
                particles.transform.position = boid.location;
                particles.Emit(2);
            }
            
            for (int i = 0; i < 3; i++)
            {
                flock.Run(Time.deltaTime);
            }
            
            flockTime += Time.deltaTime;
        }
    }
}
