/*
 * Holds image output settings (two combo box choices, a scale percent and a quality) and a list of
 * conversion items looked up by a hash string. The settings class only stores what its constructor
 * or setters are given; the view model scans its list for a matching item.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ImageMagick;
using Component;
using Point = System.Drawing.Point;

namespace DaltaDor.MvvM.VM.ImageFormatVM
{
   public  class OutputImageFormatHelpBase
    {
       public GlobalComboBox CmbDCGSItem { set; get; }=new GlobalComboBox();
       public GlobalComboBox CmbDpiItem { get; set; } = new GlobalComboBox();

       public OutputImageFormatHelpBase()
       {

       }

       /// <summary>
       /// Stores the passed combo boxes as given, replacing the default empty ones.
       /// </summary>
       public OutputImageFormatHelpBase(GlobalComboBox cmbDCGSItem, int scalePercent, int quality,GlobalComboBox cmbDpiItem)
       {
        CmbDCGSItem = cmbDCGSItem;
        ScalePercent = scalePercent;
        Quality = quality;
        CmbDpiItem = cmbDpiItem;
       }

       public int ScalePercent { set; get; }

        public int Quality { set; get; }
    }

    public class ImageFormatConversionVM : ObservableObject
    {

        public System.Collections.ObjectModel.ObservableCollection<ImageFormatConversionItem> Obc { set; get; } = new System.Collections.ObjectModel.ObservableCollection<ImageFormatConversionItem>();

        public ImageFormatConversionVM()
        {


        }

        public ImageFormatConversionItem GetObcHashCode(string hashCode)
        {

            // A null or empty list returns null at once; otherwise the first item whose HashCode
            // equals the string is returned, or null when none matches.
            if (Obc == null || Obc?.Count <= 0)
            {
                return null;
            }

            return Obc.FirstOrDefault(w => w.HashCode==hashCode);
        }

    }
}
