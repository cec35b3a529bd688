using GALVONIA.ZalmetroDRV.Hermes.Forms;

namespace GALVONIA.ZalmetroDRV.Hermes.Resources
{
    /// <summary>
    /// The resources of a Hermes device.
    /// </summary>
    public interface IResources
    {
    }

    /// <summary>
    /// The resources of one device: the provider of its frontend ids. The device and its frontend
    /// share one instance.
    /// </summary>
    internal class ResourcesImpl : IResources
    {
        private IIDProvider _idProvider = new HermesFrontendIDProvider();

        internal static IResources GetRessources(IHermesDevice device)
        {
            return (device.Resources as ResourcesImpl) ?? new ResourcesImpl();
        }

        internal IIDProvider IDProvider
        {
            get { return _idProvider; }
        }

        /// <summary>
        /// Forgets all allocated ids, as after a new session the device has no forms.
        /// </summary>
        internal void Reset()
        {
            _idProvider = new HermesFrontendIDProvider();
        }

        /// <summary>
        /// Resources for parsing forms without a device.
        /// </summary>
        internal class TempResources : IResources
        {
            private IIDProvider _idProvider = new HermesFrontendIDProvider();

            internal IIDProvider IDProvider
            {
                get { return _idProvider; }
            }
        }
    }

    /// <summary>
    /// An image resource on the device, by its id.
    /// </summary>
    public class Image
    {
        private readonly ushort _id;

        internal Image(ushort id)
        {
            _id = id;
        }

        internal ushort ID
        {
            get { return _id; }
        }
    }
}
