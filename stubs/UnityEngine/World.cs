// Stand-in for Unity's input, camera, physics, navigation and animation, in their plainest form.
// Left out: a renderer, colliders and every physics beyond the floor (the plane y = 0 that the main
// camera looks straight down on), path finding around obstacles, animation clips and state machines.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Host.mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && Host.mouseDown;
    }

    public class Camera : Behaviour
    {
        public static Camera main => Host.live.OfType<Camera>().FirstOrDefault(Host.Runs);

        // The screen point (x, y) is the ray straight down onto the floor point (x, 0, y).
        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, transform.position.y, position.y), new Vector3(0, -1, 0));
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public static class Physics
    {
        // Hits the floor, the plane y = 0, where the ray goes down to it.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float distance = -ray.origin.y / ray.direction.y;
            if (!(distance >= 0)) return false;
            hitInfo.point = ray.origin + ray.direction * distance;
            return true;
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        Dictionary<int, double> values = new Dictionary<int, double>();

        /// <summary>The controller's parameters; the scene gives them, as the controller asset would.</summary>
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        public static int StringToHash(string name) => name.GetHashCode();

        public bool GetBool(int id) => GetFloat(id) != 0;
        public float GetFloat(int id) => values.TryGetValue(id, out double value) ? (float)value : 0;
        public int GetInteger(int id) => values.TryGetValue(id, out double value) ? (int)value : 0;
        public void SetBool(int id, bool value) => values[id] = value ? 1 : 0;
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetInteger(int id, int value) => values[id] = value;

        internal override void OnCopied() => values = new Dictionary<int, double>(values);
    }
}

namespace UnityEngine.AI
{
    /// <summary>Moves straight toward the destination at speed, facing where it goes.</summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3? destination;

        public float speed = 3.5f;
        public float angularSpeed = 120;
        public float radius = 0.5f;
        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        void Update()
        {
            velocity = Vector3.zero;
            if (destination == null) return;
            Vector3 way = destination.Value - transform.position;
            if (way.magnitude <= speed * Time.deltaTime)
            {
                transform.position = destination.Value;
                destination = null;
                return;
            }
            velocity = way * (speed / way.magnitude);
            transform.forward = velocity;
            transform.position = transform.position + velocity * Time.deltaTime;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current => Host.live.OfType<EventSystem>().FirstOrDefault(Host.Runs);

        // The stand-in has no UI raycasting, so nothing is ever selected.
        public GameObject currentSelectedGameObject => null;
    }
}
