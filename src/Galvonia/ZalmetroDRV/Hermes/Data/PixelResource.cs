using GALVONIA.ZalmetroDRV.Hermes.Resources;

namespace GALVONIA.ZalmetroDRV.Hermes.Data
{
    public struct PixelResource
    {
        private Image image;
        private byte posX;
        private byte posY;
        private byte width;
        private byte height;
        private byte alignment;
        private byte rotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="PixelResource"/> class.
        /// </summary>
        public PixelResource(Image image, byte posX, byte posY, byte width, byte height, byte alignment, byte rotation)
        {
            this.image = image;
            this.posX = posX;
            this.posY = posY;
            this.width = width;
            this.height = height;
            this.alignment = alignment;
            this.rotation = rotation;
        }

        /// <summary>
        /// Returns a byte array containing all data for this object.
        /// </summary>
        /// <returns>self convertes to byte[]</returns>
        public byte[] ToByteArray()
        {
            // The array has 8 bytes but only the first 7 are filled, so the last byte stays 0.
            byte[] txt = new byte[8];
            // Only the low byte of the image ID is kept.
            txt[0]=(byte)image.ID;
            txt[1]=posX;
            txt[2]=posY;
            txt[3]=width;
            txt[4]=height;
            txt[5]=alignment;
            txt[6]=rotation;
            
            return (txt);
        }

    }
}
