using System;
using System.Runtime.InteropServices;

namespace Prinonia.Media.Filters.Encoders
{
    /// <summary>
    /// EncoderDescription
    /// Give us a little bit more information about an Encoder, i.e. the specific type
    /// of Audio or Video encoder type.  This is determined automatically from the 
    /// DSFilterDescription (which is used internally to describe a filter on our application)
    /// </summary>
    internal class EncoderDescription : DSFilterInfo
    {
        internal EncoderDescription(Guid filterGuid, string filterDllPath, string friendlyName, DSFilterType filterType) :
            base(filterGuid, filterDllPath, friendlyName, filterType)
        {
            // Kept separately from the base field so ToString still returns the name given here.
            m_friendlyName = friendlyName;
        }

        internal Type EncoderType
        {
            get
            {
                return m_type;
            }
            
            set
            {
                m_type = value;
            }
        }
        
        public override string ToString()
        {
            return m_friendlyName;
        }
        
		private string      	m_friendlyName;
		private Type 			m_type;
    }

    /// <summary>
    /// VideoEncoder
    /// Describes a video encoder filter.
    /// </summary>
    internal class VideoEncoder : Encoder
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ConfigureFilter(int width, int height)
        {
            return true;
        }
    }    

    /// <summary>
    /// EncoderFactory
    /// DSFilterFactory used to create encoder type filters
    /// This implementation takes care of encoder type filters by creating proper EncoderDescription(s)
    /// and Video / Audio Encoders when a instance is requested.
    /// </summary>
    public class EncoderFactory : DSFilterFactory
    {
        protected override unsafe IDSFilterInfo CreateFilterInfo(System.Guid filterId, string filterPath, DSFilterType filterType, string filterFriendlyName, IClassFactory* filterClassFactory)
        {
            // Create an internal filter descriptor
            IDSFilterInfo filterInfo = base.CreateFilterInfo( filterId, filterPath, filterType,  filterFriendlyName, filterClassFactory);
            // Create the specific encoder descriptor
            EncoderDescription encoderInfo = new EncoderDescription(filterId, filterInfo.FilePath, filterInfo.FriendlyName, filterInfo.FilterType);

            // When both flags are set, Video wins. When neither is set, EncoderType stays null.
            if (filterInfo.FilterType.HasFlag(DSFilterType.Video) == true)
            {
                encoderInfo.EncoderType = typeof(VideoEncoder);
            }
            else if (filterInfo.FilterType.HasFlag(DSFilterType.Audio) == true)
            {
                encoderInfo.EncoderType = typeof(AudioEncoder);
            }

            return encoderInfo;

        }
        
        public EncoderFactory(string libFileName, Guid filterid, DSFilterType filterType, string filterFriendlyName) : 
            base(libFileName, filterid, filterType, filterFriendlyName)
        {
            
        }
    }
}
