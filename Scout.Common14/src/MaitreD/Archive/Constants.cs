/*
 * Holds the shape name string for archive objects as one public static field.
 */
using Amazon;
using Amazon.Runtime;
using Scout.Common14.MaitreD;
using System;
using System.ComponentModel.Design;

namespace Scout.Common14.MaitreD.Archive
{
    public class Constants
    {
        public static String ShapeName = "maitred-archive";
    }
}
