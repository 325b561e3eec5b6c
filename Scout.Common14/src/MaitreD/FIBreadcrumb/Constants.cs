/*
 * Holds the shape name that the artefact accessors beneath this namespace pass to their base
 * classes.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.IO;
using Amazon.S3.Model;
using Scout.Common14.MaitreD;
using System;
using System.Security.Cryptography;
using Scout.Common14.Aws;

namespace Scout.Common14.MaitreD.FIBreadcrumb
{
    public class Constants
    {
        public static String ShapeName = "maitred-fibreadcrumb";
    }
}
