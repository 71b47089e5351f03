/*
 * Builds a car at runtime from a Car definition. A body rigidbody and two wheel rigidbodies are
 * created under this transform, joined by wheel joints from the body. The chassis prefab is then
 * instantiated under the body, and for each customization either its level's visual or the default
 * one is attached. Physics must come first, because visuals parent under the body and wheel
 * objects it creates. The resulting rigidbodies, joints, chassis bindings, weapon and wheel radius
 * are exposed for other systems.
 */
using System.Linq;
using UnityEngine;

namespace Assets
{
    [RequireComponent(typeof(CarController))]
    public sealed class CarView : MonoBehaviour
    {
        public Rigidbody2D Body { get; private set; }
        public WheelJoint2D FrontWheelJoint { get; private set; }
        public WheelJoint2D RearWheelJoint { get; private set; }
        private GameObject _body;
        
        private GameObject _frontWheel;
        private GameObject _rearWheel;
        public float WheelRadius { get; private set; }

        public CarChassisBindings CarChassisBindings { get; private set; }

        public Weapon Weapon { get; private set; }

        /// <summary>
        /// Uses the player's own saved progress for this car.
        /// </summary>
        public void InitWith(Car car, bool kinematic)
        {
            InitWith(car, kinematic, PlayerManager.Instance.Player.Cars[car]);
        }

        public void InitWith(Car car, bool kinematic, CarsInventory.CarProgress carProgress)
        {
            CreatePhysics(car, kinematic);
            CreateVisuals(car, carProgress);
        }

        private void CreateVisuals(Car car, CarsInventory.CarProgress carProgress)
        {
            // Scaling this root scales the body and both wheels, which are all its children.
            transform.localScale = Vector3.one * car._carSize;

            GameObject chassisPrefab = ContentManager.Instance.LoadCarsPrefab(car._chassisAssetKey);
            GameObject chassisVisualInstance = Instantiate(chassisPrefab, _body.transform, false);
            
            Debug.Log(carProgress);

            CarChassisBindings = chassisVisualInstance.GetComponent<CarChassisBindings>();

            // Each customization ID is resolved on its own: a negative level means nothing was
            // bought, so the default visual is used.
            foreach (var custom in carProgress._customizationLevels)
            {
                var id = custom.Key;
                var level = custom.Value;

                if (level < 0)
                {
                    CreateDefaultVisual(car, id);
                }
                else
                {
                
                    // Picks the variant for this ID whose _level equals the stored level; for
                    // example, Nitro at level 2 needs an entry with ID Nitro and level 2,
                    // otherwise it falls back to the default.
                    var variants = car._customizations.Where(s => s._customization == id).ToArray();
                    int variantIndex = System.Array.FindIndex(variants, s => s._level == level);

                    if (variants.Length == 0 || variantIndex == -1)
                    {
                        Debug.LogWarningFormat("Car schema is missing a customization: ID={0} Level={1}", id, level);
                        CreateDefaultVisual(car, custom.Key);
                    }
                    else
                    {
                        CreateCustomVisual(car, custom.Key, variants[variantIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Only Tyres has a default visual, built from the car's base wheel asset; the other IDs
        /// add nothing.
        /// </summary>
        private void CreateDefaultVisual(Car car, Customization.ID id)
        {
            switch (id)
            {
                case Customization.ID.Fuel:
                    break;
                case Customization.ID.Tyres:
                    CreateWheelsVisual(car, car._wheelAssetKey);
                    break;
                case Customization.ID.Weapon:
                    break;
                case Customization.ID.Nitro:
                    break;
                case Customization.ID.Plow:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tyres are mounted on the wheel objects; every other ID needs a binding transform on the
        /// chassis and is parented under it.
        /// </summary>
        private void CreateCustomVisual(Car car, Customization.ID id, Car.CustomizationData customization)
        {
            if (id == Customization.ID.Tyres)
            {
                CreateWheelsVisual(car, customization._assetKey);
            }
            else if (CarChassisBindings.Contains(id))
            {
                GameObject visualPrefab = ContentManager.Instance.LoadCarsPrefab(customization._assetKey);
                if (visualPrefab)
                {
                    var visualInstance = Instantiate(visualPrefab, CarChassisBindings[id], false);

                    // A road collision source on the attached part is registered with the chassis'
                    // main collision source.
                    var roadColSource = visualInstance.GetComponent<RoadCollisionSource>();
                    if (roadColSource)
                    {
                        CarChassisBindings.CollisionSource.AddDependant(roadColSource);
                    }

                    if (id == Customization.ID.Weapon)
                    {
                        // Weapon is assigned only here, so it stays null unless a weapon
                        // customization visual was created.
                        Weapon = visualInstance.GetComponentInChildren<Weapon>();
                    }
                }
                else
                {
                    Debug.LogError("Customization visual not found in cars bundle - " + customization._assetKey);
                }
            }
            else
            {
                Debug.LogError("Chassis does not have a transform for binding - " + id);
            }
        }

        /// <summary>
        /// The wheel radius comes from the prefab's CircleCollider2D, or is 1 if it has none; the
        /// same prefab is cloned onto both wheels.
        /// </summary>
        private void CreateWheelsVisual(Car car, string wheelAssetKey)
        {
            GameObject wheelPrefab = ContentManager.Instance.LoadCarsPrefab(wheelAssetKey);
            WheelRadius = 1.0f;
            CircleCollider2D wheelCollider = wheelPrefab.GetComponent<CircleCollider2D>();
            if(wheelCollider != null)
            {
                WheelRadius = wheelCollider.radius;
            }
            Instantiate(wheelPrefab, _frontWheel.transform, false);
            Instantiate(wheelPrefab, _rearWheel.transform, false);
        }

        /// <summary>
        /// The body sits at this transform's origin, so the same anchor value serves as both the
        /// wheel's local position and the joint anchor in body space.
        /// </summary>
        private void CreatePhysics(Car car, bool kinematic)
        {
            //Create body.
            _body = new GameObject("Body");
            _body.transform.SetParent(transform, false);
            Body = _body.AddComponent<Rigidbody2D>();
            Body.mass = car._mass;
            Body.centerOfMass = car._centerOfMass;

            //Create wheel joints.
            RearWheelJoint = _body.AddComponent<WheelJoint2D>();
            FrontWheelJoint = _body.AddComponent<WheelJoint2D>();

            //Create front wheel body.
            _frontWheel = new GameObject("FrontWheel");
            _frontWheel.transform.SetParent(transform, false);
            _frontWheel.transform.localPosition = car._frontWheelAnchor;
            
            //Create rear wheel body.
            _rearWheel = new GameObject("RearWheel");
            _rearWheel.transform.SetParent(transform, false);
            _rearWheel.transform.localPosition = car._rearWheelAnchor;

            //Create wheels.
            Rigidbody2D rearBody = _rearWheel.AddComponent<Rigidbody2D>();
            rearBody.mass = car._wheelMass;
            RearWheelJoint.connectedBody = rearBody;
            RearWheelJoint.anchor = car._rearWheelAnchor;
            RearWheelJoint.suspension = car._suspensionRear;

            Rigidbody2D frontBody = _frontWheel.AddComponent<Rigidbody2D>();
            frontBody.mass = car._wheelMass;
            FrontWheelJoint.connectedBody = frontBody;
            FrontWheelJoint.anchor = car._frontWheelAnchor;
            FrontWheelJoint.suspension = car._suspensionFront;

            // One friction material built from the car's traction is shared by both wheels.
            PhysicsMaterial2D material = new PhysicsMaterial2D();
            material.friction = car._traction;
            frontBody.sharedMaterial = rearBody.sharedMaterial = material;

            // In kinematic mode the car ignores forces, for display use where physics must not
            // move it.
            if (kinematic)
            {
                Body.isKinematic = true;
                rearBody.isKinematic = true;
                frontBody.isKinematic = true;
            }
        }

        /// <summary>
        /// The wheels lie under this transform too, and are walked again from their own objects.
        /// Each root itself is not relabelled, only what lies under it.
        /// </summary>
        public void SetLayerRecursively(int layer)
        {
            SetLayerInternal(layer, transform);
            SetLayerInternal(layer, FrontWheelJoint.connectedBody.transform);
            SetLayerInternal(layer, RearWheelJoint.connectedBody.transform);
        }

        /// <summary>
        /// Walks depth-first, setting each child's layer before descending into it.
        /// </summary>
        private void SetLayerInternal(int layer, Transform root)
        {
            foreach (Transform t in root)
            {
                t.gameObject.layer = layer;
                SetLayerInternal(layer, t);
            }
        }
    }
}
