using UnityEngine;
using UnityEngine.AI;

public class ClientLogic : MonoBehaviour
{
    Animator a;
    NavMeshAgent na;
    NetTransform nt;

    int speedID;

    // Start is called before the first frame update
    void Start()
    {
        this.a = GetComponent<Animator>();
        // NetTransform is added at runtime and reads NetIdentity in its Start, so this object
        // needs a NetIdentity.
        this.na = gameObject.AddComponent<NavMeshAgent>();
        this.nt = gameObject.AddComponent<NetTransform>();

        na.speed = 2f;//2m/s
        na.angularSpeed = 360;//度/s -> 1秒旋转360度

        na.radius = 0.3f; //碰撞截面半径
    }

    public void Goto(Vector3 pos)
    {
        na.SetDestination(pos);
    }

    // Update is called once per frame
    void Update()
    {
        // Capped at 0.49, so the animator never gets a value above it, even at the agent's 2 m/s.
        a.SetFloat("Speed_f", Mathf.Min(0.49f, na.velocity.magnitude));
    }
}
