// Camera stand-in for GalteRo: a console program that plays three network cameras on loopback
// addresses (see Camera.cs). Start: mono CameraStub.exe <folder that plays the SD card>
using System;
using System.Threading;

namespace CameraStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string sdFolder = (args.Length > 0) ? args[0] : "sd";
            foreach (Camera camera in Camera.startAll(sdFolder))
            {
                Console.WriteLine("{0} camera at http://{1}:{2}/", camera.Chipset, camera.Address, Camera.HTTP_PORT);
            }
            Console.WriteLine("Answering the search on UDP ports {0} and {1}. Stop with Ctrl+C.", GalteRo.Constants.WINBOND_DISC_PORT, GalteRo.Constants.HISILICON_BC_DISC_PORT);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
