/*
 * Holds a major and a minor program version with a comment, serialized by name through
 * ISerializable and ordered by major number first, then minor. The parameterless constructor gives
 * the program's own version, 0.2. The two-number constructor builds any other version for
 * comparison.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Remoting.Messaging;

namespace Quidic {
    [Serializable()]
    public class Version : ISerializable
    {
        private int     majorVer;
        private int     minorVer;
        private string  comment;

        public int MajorVer { get { return majorVer; } }
        public int MinorVer { get { return minorVer; } }
        public Version()
        {
            majorVer = 0;
            minorVer = 2;
            comment  = "";
        }

        public Version(int majorVer, int minorVer)
        {
            this.majorVer = majorVer;
            this.minorVer = minorVer;
        }

        /// <summary>
        /// These keys are the ones the deserializing constructor reads, so renaming one on only one
        /// side makes GetValue throw when stored versions are read back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("majorVer", majorVer, typeof(int));
            info.AddValue("minorVer", minorVer, typeof(int));
            info.AddValue("comment", comment, typeof(string));
        }

        public Version(SerializationInfo info, StreamingContext context)
        {
            majorVer = (int)info.GetValue("majorVer", typeof(int));
            minorVer = (int)info.GetValue("minorVer", typeof(int));
            comment = (string)info.GetValue("comment", typeof(string));
        }

        /// <summary>
        /// Major numbers decide first, and minor numbers only break ties: 1.0 &lt; 0.9 is false
        /// because 1 &gt; 0, while 0.2 &lt; 0.10 is true because 2 &lt; 10. A null operand throws,
        /// since the fields are read directly.
        /// </summary>
        public static  bool operator <(Version obj1, Version obj2){
            if(obj1.majorVer < obj2.majorVer){
                return true;
            }

            if(obj1.majorVer > obj2.majorVer){
                return false;
            }

            return obj1.minorVer < obj2.minorVer;
        }

        public static bool operator >(Version obj1, Version obj2)
        {
            if(obj1.majorVer > obj2.majorVer){
                return true;
            }

            if(obj1.majorVer < obj2.majorVer){
                return false;
            }

            return obj1.minorVer > obj2.minorVer;
        }

        /// <summary>
        /// Uses the same major-first rule, with equal versions such as 0.2 and 0.2 giving true here
        /// and in &gt;=. == is not overloaded, so it still compares references.
        /// </summary>
        public static bool operator <=(Version obj1, Version obj2)
        {
            if(obj1.majorVer < obj2.majorVer){
                return true;
            }

            if (obj1.majorVer > obj2.majorVer){
                return false;
            }

            return obj1.minorVer <= obj2.minorVer;
        }

        public static bool operator >=(Version obj1, Version obj2)
        {
            if(obj1.majorVer > obj2.majorVer){
                return true;
            }

            if (obj1.majorVer < obj2.majorVer){
                return false;
            }

            return obj1.minorVer >= obj2.minorVer;
        }
    }    
}
