using System;
using System.Collections;
using System.Text;
using Calranex.CtiOs.Util.Keywords;
using Calranex.CtiOs.Util;

namespace Calranex.CtiOs.Cil
{
   /// <summary>
   /// <para> Description: </para>
   /// <para>   Container for one or more <see cref="Arg"/>.
   /// <code>
   /// Arguments  arArg    = new Arguments();
   ///  
   /// Arg        arData1  = new Arg(), arData2 = new Arg();
   /// arData1.Value( "SampleValue1" );
   /// arData2.Value( 1234 );
   /// 
   /// //
   /// // Add Arg values into arArg using 3 different methods
   /// // 1. Arguments.SetValue(string sKey, Arg value)
   /// // 2. Arguments.SetValue(EnumKeywords_CtiOs sCtiKeyword, Arg value)
   /// // 3. Arguments.Arg() = indexer operator
   /// // 
   /// // For methods #1 and #2, the key can be a string
   /// // value, but an Arg will always be added to the
   /// // Arguments table by using the indexer operator.
   /// // The string key will be ignored
   /// //
   /// 
   /// // Add Arg value in arData1 with a key of "KEY_SAMPLE_PARAM_1"
   /// arArg.SetValue( "KEY_SAMPLE_PARAM_1", arData1 );
   /// 
   /// // Add Arg value in arData2 with a key of "KEY_SAMPLE_PARAM_2"
   /// arArg.SetValue( "KEY_SAMPLE_PARAM_2", arData2 );
   ///
   /// // Add argument using an enum as a key
   /// // (recommended way to access Arg values)
   /// arArg.SetValue( EnumKeywords_CtiOs.ekwRouterClientID, 99 );
   /// 
   /// // Replace Arg at "KEY_SAMPLE_PARAM_2" key with a string value
   /// // using the indexer operator
   /// arArg[ "KEY_SAMPLE_PARAM_2" ].Value(  "New stuff" );
   /// 
   /// // write all arguments
   /// // extracting argument name/values using their indexes
   /// for ( int i=1; i <= arArg.NumElements(); i++ )
   /// {
   ///    bool isValid = arArg.GetElementKey( i, out sKey );
   ///    Calranex.CtiOs.Cil.Arg arArgument;
   ///    isValid = arArg.GetElement( i, out arArgument );
   ///    
   ///    //
   ///    // Print argument value based on its type
   ///    // if we don't know the type of an Arg object, we can
   ///    // use the FormatArgString method for a friendlier
   ///    // display.
   ///    //
   ///    if ( arArgument.GetArgType() == ArgDataType.ARG_INT )
   ///    {
   ///       int value;
   ///       arArgument.GetValueInt( out value );
   ///       Console.WriteLine( "Argument: "+ sKey +" = "+value );
   ///    }
   /// }
   /// 
   /// // examine argument values by their name
   /// // using the GetValue method on an Arguments object
   /// // 
   /// if ( arArg.IsValid("KEY_BOOL_1") )                          
   /// {                                                           
   ///    bool onlineStatus;                                      
   ///    arArg.GetValueBool("KEY_BOOL_1", out onlineStatus);     
   /// }                                                           
   /// 
   /// // deal with value as an Arg object
   /// // using the Arg [] indexer method on an Arguments object
   /// if ( arArg.IsValid("KEY_BOOL_1") )
   /// {
   ///    Arg value = arArg[ "KEY_BOOL_1" ];
   ///    bool onlineStatus;
   ///    value.GetValueBool( out onlineStatus );
   /// }
   /// 
   /// // get numeric value by CtiOs keyword
   /// int nODN;
   /// arArg.GetValueInt( EnumKeywords_CtiOs.ekwODN, out nODN );
   ///
   /// // format names and values of arguments for pretty reporting
   /// Console.WriteLine( arArg.DumpArgs() );                
   /// </code>
   /// </para>
   /// </summary>
   public class Arguments : Arg
   {
      // temporary data cache for iteration speed improvements
      // avoids resequencing lists from the beginning every time
      //
      // Ints
      protected internal IDictionary      m_ArgMapInt = null;     // SortedList used for speed and memory efficiency
      // Strings
      protected internal IDictionary      m_ArgMap = null;        // SortedList used for sorting, seek speed and memory efficiency
      /// <summary>
      /// 1-based position reached by m_SeqIterator, or -1 when nothing is cached; FindItem restarts
      /// from the first entry whenever it is -1.
      /// </summary>
      protected internal int              m_PrevItemInt;
      protected internal int              m_PrevItem;
      protected internal IDictionaryEnumerator
                                          m_SeqIteratorInt;
      protected internal IDictionaryEnumerator
                                          m_SeqIterator;
      /// <summary>
      /// The cached entry is the live enumerator itself, not a copy of the entry, so its Current is
      /// only meaningful while the map is unchanged.
      /// </summary>
      protected internal IDictionaryEnumerator
                                          m_PrevMapEntryInt;
      protected internal IDictionaryEnumerator
                                          m_PrevMapEntry;
      //
      // Constructor / Destructor / cloners
      //

     /// <summary>
     /// <para> Default constructor </para>
     /// </summary>
     public Arguments()
        : base()
      {
         LOG( METHODS, "Arguments()" );
         m_iType = ArgDataType.ARG_ARGARRAY;
         m_PrevItem = -1;
         m_PrevItemInt = -1;
         m_SeqIteratorInt = null;
         m_SeqIterator = null;
         m_PrevMapEntryInt = null;
         m_PrevMapEntry = null;
         // String keys compare case-insensitively, so "Key" and "KEY" land on the same entry; both
         // maps are wrapped as synchronized, and the class also locks m_cs around multi-step work.
         SortedList localSortedList = new SortedList( new CaseInsensitiveComparer() );
         m_ArgMap = SortedList.Synchronized( localSortedList );
         // Keyword IDs sort in ascending numeric order, and that order is the order seen by
         // index-based access and by Pack2.
         localSortedList = new SortedList();
         m_ArgMapInt = SortedList.Synchronized( localSortedList );
      }

      /// <summary>
      /// <para> Clear table </para>
      /// </summary>
      protected internal virtual void Initialize()
      {
         LOG( METHODS, "Initialize()" );
         lock( m_cs )
         {
           //
           // Initializes member variables
           //  1. Resets iterators (GetFirstItem, GetNextItem, or GetItem)
           //  2. Clears argument maps
           //
           ResetIterators();
           m_ArgMap.Clear();
           m_ArgMapInt.Clear();
         }
      }

      ///<summary>
      /// 
      /// <para> Converts a Enum_CtiOs enum type to an Int32.</para>
      /// 
      /// <para> (Enum_CtiOs enums based on Int32's )</para>
      /// 
      ///<param name="eKey">
      /// <para> [in]  - A Enum_CtiOs enumerated type that will be converted to an Int32 </para>
      ///</param>
      /// 
      ///<return>
      ///<para>
      /// A converted Enum_CtiOs to Int32 value </para>
      ///</return>
      ///</summary>	
      private int  EnumCtiOsToInt32(Enum_CtiOs eKey)
      {
	      return (Int32) eKey;
      }

      /// <summary>
      /// 
      /// <para> Clones this <see cref="Arguments"/> object.  </para>
      /// 
      /// <para> This method clones contents of the Arguments objects and not the pointers to them. </para>
      /// 
      /// <para> Each item is cloned and added to the new Arguments under the same key. </para>
      /// <para> Returns null if an element or its key cannot be read. </para>
      /// </summary>
      /// 
      /// <returns> the cloned Arguments object </returns>
      /// 
      public override Object Clone()
      {
         LOG( METHODS, "Clone()" );
         // Each element is read by position and stored again under its key name; SetValue(string,
         // Arg) turns names of known keywords back into numeric keys, so every entry returns to
         // the same map it came from.
         Arguments arClone = new Arguments();
         for ( int i = 1; i <= NumElements(); i++ )
         {
            string key = "";
            if (!GetElementKey(i, out key) )
            {
               LOG( CRIT, "Clone, Failed to get key for element" + i );
               // A failed read gives back no partial copy: the caller receives null rather than a
               // clone missing entries.
               return null;
            }

            Arg argItem = new Arg();
            if ( !GetElement( i, out argItem) )
            {
               LOG( CRIT, "Clone, Failed to get element" + i );
               return null;
            }

            // Each Arg is cloned, so the copy shares no stored values with this object.
            Arg arClonedArg = (Arg) argItem.Clone();
            arClone.SetValue( key, arClonedArg );
            LOG( LOGIC, "Cloned Arg for key [" + key + "]" );
         }

         return arClone;
      }

      /// <summary>
      /// <para> Provides log message prefix </para>
      /// </summary>
      /// <returns>trace prefix for logging</returns>
      protected internal override string GetTracePrefix()
      {
         // The prefix counts both maps, e.g. 2 keyword entries and 3 text entries give "...(hash,
         // items: 5).".
         int iPrefixTableSize = 0;

         // prefix NumElements
         if ( m_ArgMapInt != null )
            iPrefixTableSize += m_ArgMapInt.Count;
         if ( m_ArgMap != null )
            iPrefixTableSize += m_ArgMap.Count;

         return (
                  m_sClass + "(" + GetHashCode() +
                  ", items: " + iPrefixTableSize + ")."
                );
      }
      //
      // Iterators
      //
      ///<summary>
      /// <para> Finds Arg at item index</para>
      /// </summary>
      ///<param name="iIndex">[in] - index of Arg to retrieve.</param>
      ///<returns> A <see cref="DictionaryEntry"/>. </returns>
      private IDictionaryEnumerator FindItem(int iIndex)
      {
         lock( m_cs )
         {
            // Don't bother with this if the index is beyond the size
            // A position beyond the count cannot be reached, so the walk is skipped.
            if ( (m_ArgMap == null) || (m_ArgMap.Count < iIndex) )
            {
               LOG( WARN, "FindItem, Index(" + iIndex + ") out of range." );
               return null;
            }
            // The same position as the last call reuses the enumerator already resting on that
            // entry.
            if ( iIndex == m_PrevItem )
            {
               return m_PrevMapEntry;
            }

            //
            // If index is out of range of the previously cached one
            // then reset the iterator back to the beginning
            //
            if ( (iIndex < m_PrevItem) || (m_PrevItem == -1) )
            {
               m_SeqIterator = m_ArgMap.GetEnumerator();
               m_PrevItem = 0;
               m_PrevMapEntry = null;
            }

            //
            // proceed with sequential search
            //
            for ( ;
               m_PrevItem < iIndex && m_SeqIterator.MoveNext();
                    m_PrevItem++
                    )
            {
               m_PrevMapEntry = m_SeqIterator;
            }

            // MoveNext returned false before reaching the position, so the map is shorter than
            // asked.
            if ( m_PrevItem != iIndex )
            {
               LOG( WARN, "FindItem, Index(" + iIndex + ") out of range." );
               return null;
            }
            return m_PrevMapEntry;
         }
      }

      ///<summary>
      /// <para> Finds Arg at item index </para>
      /// </summary>
      ///<param name="iIndex">[in] - index of Arg to retrieve.</param>
      ///<returns> A <see cref="DictionaryEntry"/> </returns>
      private IDictionaryEnumerator FindItemInt(int iIndex)
      {
         lock( m_cs )
         {
            // Don't bother with this if the index is beyond the size
            if ( (m_ArgMapInt == null) || (m_ArgMapInt.Count < iIndex) )
            {
               LOG( WARN, "FindItemInt, Index(" + iIndex + ") out of range." );
               return null;
            }

            if ( iIndex == m_PrevItemInt )
            {
               return m_PrevMapEntryInt;
            }

            //
            // If index is out of range of the previously
            // cached one then reset the iterator
            // back to the beginning
            //
            if ( (iIndex < m_PrevItemInt) || (m_PrevItemInt == -1) )
            {
               m_SeqIteratorInt = m_ArgMapInt.GetEnumerator();
               m_PrevItemInt = 0;
               m_PrevMapEntryInt = null;
            }

            //
            // proceed with sequential search
            //
            for ( ;
               (m_PrevItemInt < iIndex) && m_SeqIteratorInt.MoveNext();
                     m_PrevItemInt++
                  )
            {
               m_PrevMapEntryInt = m_SeqIteratorInt;
            }
            if ( m_PrevItemInt != iIndex )
            {
               LOG( WARN, "FindItemInt, Index(" + iIndex + ") out of range." );
               return null;
            }

            return m_PrevMapEntryInt;
         }
      }

      ///<summary>
      /// <para> Finds Arg at item index </para>
      /// </summary>
      ///<param name="iIndex">[in] - index of Arg to retrieve.</param>
      ///<returns> A <see cref="DictionaryEntry"/> enumerator. </returns>
      private IDictionaryEnumerator FindItemAt(int iIndex)
      {
         lock( m_cs )
         {
            // Valid positions are 1 through NumElements(); zero and negative values are rejected
            // here.
            if ( (iIndex > 0) && (iIndex <= (m_ArgMapInt.Count + m_ArgMap.Count)) )
            {
               if ( iIndex <= m_ArgMapInt.Count )
               {
                  return FindItemInt( iIndex );
               }
               //
               // Adjust index to conform to index used by FindItem()
               //
               return FindItem( iIndex - m_ArgMapInt.Count );
            }
            LOG( WARN, "FindItemAt, Index(" + iIndex + ") out of range." );
            return null;
         }
      }

      /// <summary>
      ///  <para>Clears argument list. </para>
      /// </summary>
      public virtual void Clear()
      {
         LOG( METHODS, "Clear()" );

         // Iterators are dropped before the maps change so no cached enumerator outlives the
         // entries it walked; the lock keeps another thread from caching one in between.
         lock( m_cs )
         {
            ResetIterators();
            m_ArgMap.Clear();
            m_ArgMapInt.Clear();
         }
      }

      /// <summary>
      /// <para> Resets all iterators.</para>
      /// </summary>
      protected internal virtual void ResetIterators()
      {
         lock( m_cs )
         {
            LOG( METHODS, "ResetIterators()" );
            m_PrevItem = -1;
            m_SeqIterator = null;
            m_PrevMapEntry = null;
            // Int's
            m_PrevItemInt = -1;
            m_SeqIteratorInt = null;
            m_PrevMapEntryInt = null;
         }
      }

      /// <summary>
      /// <para> Gets number of <see cref="Arg"/> in <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <returns>Number of arguments in Arguments.</returns>
      public virtual int NumElements()
      {
         lock( m_cs )
         {
            return ( m_ArgMap.Count + m_ArgMapInt.Count );
         }
      }

     /// <summary>
     ///   <para> Remove a <see cref="Arg"/> from <see cref="Arguments"/> list. </para>
     /// </summary>
     /// <param name="sKey">[in] - key to use for the arugment value.</param>
     /// <returns> Whether item was removed successfully.</returns>
      public virtual bool RemoveItem(string sKey)
      {
         if ( null == sKey )
         {
            return false;
         }

         sKey = sKey.Trim();

         LOG( METHODS, "RemoveItem( string \"" + sKey + "\" )" );
         int   iKeyID;
         //
         // Check to see if we need to use the ints or strings
         //
         lock( m_cs )
         {
            // A text key naming a known keyword is stored under the number, so it must be removed
            // from the keyword map, not the text map.
            iKeyID = (int) CtiOs_KeyStringMap.GetKeyID( sKey );
            if ( iKeyID > Int32_CtiOs.ekwUnknownKeyword )
            {
               //
               // Since there are so few ints we can afford to erase
               // these items
               //
               if ( m_ArgMapInt.Contains( iKeyID ) )
               {
                  m_ArgMapInt.Remove( iKeyID );
                  // Removal invalidates the cached enumerators and shifts the positions of later
                  // entries.
                  ResetIterators();
                  return true;
               }
               return false;
            }

            if ( m_ArgMap.Contains( sKey ) )
            {
               m_ArgMap.Remove( sKey );
               ResetIterators();
               return true;
            }

            return false;
         }
      }

      /// <summary>
      /// <para> Remove a <see cref="Arg"/> from <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="eKey">[in] Enum_CtiOs key to use for the argument value.</param>
      /// <returns> Whether item was removed successfully. </returns>
      public virtual bool RemoveItem(Enum_CtiOs eKey)
      {
         lock( m_cs )
         {
            int keyID = (int) eKey;
            //
            // Since there are so few ints we can afford to erase
            // these items
            //
            if ( m_ArgMapInt.Contains( keyID ) )
            {
               m_ArgMapInt.Remove( keyID );
               ResetIterators();
               return true;
            }
            return false;
         }
      }

      //
      // GetValue()
      // GetValue[Type]() wrappers
      //
      /// <summary>
      /// <para> Get an <see cref="Arg"/> by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="obArg">[out] - reference to the Arg object found (null if no items are found)</param>
      /// <returns>Whether obArg was set</returns>
      public virtual bool GetValue(string sKey, out Arg obArg)
      {
         int   iKeyID;
         lock( m_cs )
         {
            // obArg is null on every false return.
            obArg = null;

            if (null == sKey)
               return false;

            sKey = sKey.Trim();

            //
            // Check to see if we need to use the ints or strings
            //
            iKeyID = (int) CtiOs_KeyStringMap.GetKeyID( sKey );
            // Text keys naming a known keyword are looked up only in the keyword map; a miss there
            // does not fall back to the text map.
            if ( iKeyID > Int32_CtiOs.ekwUnknownKeyword )
            {
               // found a valid key id, now try to find the Arg
               if ( m_ArgMapInt.Contains( iKeyID ) )
               {
                  obArg = (Arg) m_ArgMapInt[ iKeyID ];
                  return true;
               }
               return false;
            }

            if ( m_ArgMap.Contains( sKey ) )
            {
               obArg = (Arg) m_ArgMap[ sKey ];
               return true;
            }
            return false;
         }
      }

      /// <summary>
      /// <para> Get an int value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="nValue">[out] - reference to the int value (Int32 value = Int32.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueInt(string sKey, out int nValue)
      {
         // Int32.MaxValue is returned in nValue whenever the key is missing or the Arg gives no
         // int value.
         nValue = Int32.MaxValue;
         if ( null == sKey )
         {
            return false;
         }

         sKey = sKey.Trim();

         Arg      obArg   = null;
         if ( GetValue( sKey, out obArg ) && obArg.GetValueInt( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an unsigned int value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="nValue">[out] - reference to the UInt value (Int64.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueUInt(string sKey, out long nValue)
      {
         nValue = Int64.MaxValue;
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         Arg      obArg   = null;
         if ( GetValue( sKey, out obArg ) && obArg.GetValueUInt( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an short value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="nValue">[out] - reference to the short value (int16 value = int16.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueShort(string sKey, out short nValue)
      {
         nValue = Int16.MaxValue;
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         Arg      obArg   = null;
         if ( GetValue( sKey,   out obArg ) &&
              obArg.GetValueShort( out nValue )
              )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an unsigned short value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="nValue">[out] - reference to the ushort value (Int32.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueUShort(string sKey, out int nValue)
      {
         nValue = Int32.MaxValue;

         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         Arg      obArg   = null;
         if ( GetValue( sKey, out obArg ) && obArg.GetValueUShort( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an bool value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="bValue">[out] - reference to the boolean value (false if no items are found)</param>
      /// <returns>Whether bValue was set</returns>
      public virtual bool GetValueBool(string sKey, out bool bValue)
      {
         bValue = false;
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         Arg      obArg   = null;
         if (    GetValue( sKey,out obArg ) &&
                 obArg.GetValueBool( out bValue )
                 )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an string value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="strValue">[out] - reference to the string value ("" if no items are found)</param>
      /// <returns>Whether strValue was set</returns>
      public virtual bool GetValueString(string sKey, out string strValue)
      {
         // An empty string, not null, is returned when nothing is found.
         strValue = "";
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         string   strResult = null;
         Arg      obArg     = null;

         // Get the Arg for that key
         if ( GetValue( sKey, out obArg ) ) // found the Arg
         {
            if ( !obArg.GetValueString( out strResult ) ) // Arg has no value
            {
               LOG( LOGIC, "GetValueString, Arg \"" + sKey + "\" has no string value" );
               return false;
            }
         }
         else // can't find the Arg
         {
            LOG( LOGIC, "GetValueString, Arg \"" + sKey + "\" not found" );
            return false;
         }

         // Found Arg and its value is a string
         strValue = strResult;
         return true;
      }

      /// <summary>
      /// <para> Get an <see cref="Arguments"/> value given by its string key.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the arugment value.</param>
      /// <param name="arArguments">[out] - reference to the Arguments value (null if no items are found)</param>
      /// <returns>Whether arArguments was set</returns>
      public virtual bool GetValueArray(string sKey, out Arguments arArguments)
      {
         arArguments = null;
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         Arg      obArg = null;

         if ( GetValue( sKey, out obArg ) ) // found the Arg
         {
           // Only an Arguments stored directly is returned; the caller gets the same object, not a
           // copy.
           if ( obArg is Arguments )
           {
              arArguments = (Arguments) obArg;
              return true;
           }
           else // Arg is not an Arguments object!
           {
              arArguments = null;
              LOG( WARN, "GetValueArray, Key \"" + sKey + "\" is not an Arguments object." );
              return false;
           }
         }
         else // cannot find the Arg
         {
            LOG( WARN, "GetValueArray, Key \"" + sKey + "\" not found." );
            return false;
         }
      }

      /// <summary>
      /// <para> Get an <see cref="Arg"/> by its <see cref="Enum_CtiOs"/> int key.</para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="obArg">[out] - reference to the Arg object found (null if no items are found)</param>
      /// <returns>Whether obArg was set</returns>
      public virtual bool GetValue(Enum_CtiOs eKey, out Arg obArg)
      {
         int keyID = (int) eKey;
         obArg = null;
         lock( m_cs )
         {
            // Only IDs above ekwUnknownKeyword and up to ekwKeywordEnd are looked up; anything
            // else returns false and is logged.
            if ( keyID > Int32_CtiOs.ekwUnknownKeyword &&
                 keyID <= Int32_CtiOs.ekwKeywordEnd &&
                 m_ArgMapInt.Contains( keyID )
                 )
            {
               obArg = (Arg) m_ArgMapInt[ keyID ];
               return true;
            }
         }

         LOG( WARN, "GetValue, Invalid key id: " + keyID );
         return false;
      }

      /// <summary>
      /// <para> Get an int value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="nValue">[out] - reference to the int value (Int32.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueInt(Enum_CtiOs eKey, out int nValue)
      {
         nValue = Int32.MaxValue;
         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) && obArg.GetValueInt( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an unsigned value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="nValue">[out] - reference to the Uint value (UInt32.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueUInt(Enum_CtiOs eKey, out long nValue)
      {
         // The failure value is UInt32.MaxValue, unlike the text-key overload, which gives
         // Int64.MaxValue.
         nValue = UInt32.MaxValue;

         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) && obArg.GetValueUInt( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an short value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="nValue">[out] - reference to the int16 value (Int16.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueShort(Enum_CtiOs eKey, out short nValue)
      {
         nValue = Int16.MaxValue;
         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) && obArg.GetValueShort( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an ushort value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="nValue">[out] - reference to the UInt16 value (UInt16.MaxValue if no items are found)</param>
      /// <returns>Whether nValue was set</returns>
      public virtual bool GetValueUShort(Enum_CtiOs eKey, out int nValue)
      {
         nValue = UInt16.MaxValue;
         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) && obArg.GetValueUShort( out nValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an bool value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="bValue">[out] - reference to the boolean value (false if no items are found)</param>
      /// <returns>Whether bValue was set</returns>
      public virtual bool GetValueBool(Enum_CtiOs eKey, out bool bValue)
      {
         bValue = false;
         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) && obArg.GetValueBool( out bValue ) )
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// <para> Get an string value given by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="strValue">[out] - reference to the string value ("" if no items are found)</param>
      /// <returns>Whether strValue was set</returns>
      public virtual bool GetValueString(Enum_CtiOs eKey, out string strValue)
      {
         strValue = "";

         int      nKeyID = EnumCtiOsToInt32( eKey );
         string   strResult = null;
         Arg      obArg = null;

         // Get the Arg for that key
         if ( GetValue( eKey, out obArg ) ) // Found Arg
         {
            if ( !obArg.GetValueString( out strResult ) ) // Arg has no value
            {
               LOG( LOGIC, "GetValueString, Arg \"" + CtiOs_KeyStringMap.GetKeyName( nKeyID ) + "\" has no string value" );
               return false;
            }
         }
         else // Cannot find Arg
         {
            LOG( LOGIC, "GetValueString, Arg \"" + CtiOs_KeyStringMap.GetKeyName( nKeyID ) + "\" not found" );
            return false;
         }

         // Found Arg and its value is a string
         strValue = strResult;
         return true;
      }

      /// <summary>
      /// <para> Get an <see cref="Arguments"/> value give by its Enum_CtiOs key. </para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the argument value.</param>
      /// <param name="arArguments">[out] - reference to the <see cref="Arguments"/> value (== null if no items are found)</param>
      /// <returns>Whether arArguments was set</returns>
      public virtual bool GetValueArray(Enum_CtiOs eKey, out Arguments arArguments)
      {
         arArguments = null;
         int nKeyID = EnumCtiOsToInt32( eKey );

         Arg      obArg = null;
         if ( GetValue( eKey, out obArg ) ) // found the Arg
         {
           if ( obArg is Arguments ) // is the Arg an Arguments object ?
           {
              arArguments = (Arguments) obArg;
              return true;
           }
           else  // Arg not an Arguments object
           {
              arArguments = null;
              return false;
           }
         }
         // cannot find the Arg
         LOG( LOGIC, "GetValueArray, Key \"" + CtiOs_KeyStringMap.GetKeyName( nKeyID ) + "\" not found." );
         return false;
      }

      //
      // Internal routines
      //
      ///<summary>
      /// <para> Finds or adds an <see cref="Arg"/> if not is found with
      ///        the given key in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="sKey"> [in] - String name of the key.</param>
      /// <returns> Arg reference to either a found Arg or to the new Arg added. </returns>
      protected internal virtual Arg FindOrAddArg(string sKey)
      {
         lock( m_cs )
         {
            int   iKeyID;
            if ( null == sKey )
            {
               return null;
            }
            sKey = sKey.Trim();

            //
            // Check to see if we need to use the ints or strings
            //
            iKeyID = (int) CtiOs_KeyStringMap.GetKeyID( sKey );
            // Known keyword names go to the keyword map, so "name" and the keyword number refer to
            // one entry.
            if ( iKeyID > Int32_CtiOs.ekwUnknownKeyword )
            {
               if ( m_ArgMapInt.Contains( iKeyID ) )
               {
                  return (Arg) m_ArgMapInt[ iKeyID ];
               }

               //
               // Create new Arg and add it to map
               //
               ResetIterators();
               Arg arNew = new Arg();
               m_ArgMapInt[ iKeyID ] = arNew;
               return arNew;
            }

            if ( m_ArgMap.Contains( sKey ) )
            {
               return (Arg) m_ArgMap[ sKey ];
            }

            //
            // Create new Arg and add it to map
            //
            ResetIterators();
            Arg arNew2 = new Arg();
            m_ArgMap[ sKey ] = arNew2;
            return arNew2;
         }
      }

      /// <summary>
      /// <para> Finds or adds an <see cref="Arg"/> if not is found with
      ///        the given <see cref="Enum_CtiOs"/> in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="eKey"> [in] - Enum_CtiOs of the key.</param>
      /// <returns> Arg reference to either a found Arg or to the new Arg added.</returns>
      protected internal virtual Arg FindOrAddArg(Enum_CtiOs eKey)
      {
         lock( m_cs )
         {
            // Looking within ekw key space
            if ( m_ArgMapInt.Contains( (int) eKey ) )
            {
               return (Arg) m_ArgMapInt[ (int) eKey ];
            }

            //
            // Create new Arg and add it to map
            //
            ResetIterators();
            Arg arNew = new Arg();
            m_ArgMapInt[ (int) eKey ] = arNew;
            return arNew;
         }
      }

      //
      // SetValue()
      // SetValue[Type]() wrappers
      //
      /// <summary>
      /// <para> Copies all <see cref="Arg"/> of another <see cref="Arguments"/> list into this list. </para>
      /// </summary>
      /// <param name="rArguments"> [in] - the Arguments whose values are copied.</param>
      /// <returns> Always true. </returns>
      public virtual bool SetValueArguments(Arguments rArguments)
      {
         lock( m_cs )
         {
            // The count is read once; entries come from rArguments by position and are stored
            // again by key name.
            int      nMaxLengthArg = rArguments.NumElements();
            string   pArgKey;
            Arg      pArgValue;
            for ( int nArg = 1; nArg <= nMaxLengthArg; nArg++ )
            {
               pArgKey = null;
               rArguments.GetElementKey( nArg, out pArgKey );
               pArgValue = null;
               rArguments.GetValue( pArgKey, out pArgValue );
               // The Arg objects themselves are stored, not clones, so this object and rArguments
               // then share them.
               SetValue( pArgKey, pArgValue );
            }
         }
         return true;
      }
      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified int value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="iValue"> [in] - integer argument value to set.</param>
      /// <returns> Whether the Arg value was set to iValue.</returns>
      public virtual bool SetValue(string sKey, int iValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            sKey = sKey.Trim();

            arArg = FindOrAddArg( sKey );
            return arArg.SetValue( iValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified Uint value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="lValue"> [in] - unsigned integer argument value to set.</param>
      /// <returns> Whether the Arg value was set to lValue.</returns>
      public virtual bool SetValueUInt(string sKey, long lValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            // Values outside the range Arg.IsValidUInt allows are refused before any entry is
            // created, so a rejected value leaves no empty entry behind.
            if ( !Arg.IsValidUInt( lValue ) )
            {
               return false;
            }
            sKey = sKey.Trim();

            arArg = FindOrAddArg( sKey );
            return arArg.SetValueUInt( lValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified short value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="nValue"> [in] - short argument value to set.</param>
      /// <returns> Whether the Arg value was set to nValue.</returns>
      public virtual bool SetValue(string sKey, short nValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            sKey = sKey.Trim();

            arArg = FindOrAddArg( sKey );
            return arArg.SetValue( nValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified ushort value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="iValue"> [in] - unsigned integer argument value to set.</param>
      /// <returns> Whether the Arg value was set to iValue.</returns>
      public virtual bool SetValueUShort(string sKey, int iValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            if ( !Arg.IsValidUShort( iValue ) )
            {
               return false;
            }
            sKey = sKey.Trim();

            arArg = FindOrAddArg( sKey );
            return arArg.SetValueUShort( iValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified bool value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="bValue"> [in] - boolean argument value to set.</param>
      /// <returns> Whether the Arg value was set to bValue.</returns>
      public virtual bool SetValue(string sKey, bool bValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            arArg = FindOrAddArg( sKey );
            return arArg.SetValue( bValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified string value. </para>
      /// </summary>
      /// <param name="sKey"> [in]- string key to use for the argument value. </param>
      /// <param name="sValue"> [in] - string argument value to set.</param>
      /// <returns> Whether the Arg value was set to sValue.</returns>
      public virtual bool SetValue(string sKey, string sValue)
      {
         Arg arArg;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            sKey = sKey.Trim();

            arArg = FindOrAddArg( sKey );
            return arArg.SetValue( sValue );
         }
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified string in the <see cref="Arguments"/> list. </para>
      /// </summary>
      /// <param name="sKey"> [in] - string key to use for the argument value.</param>
      /// <param name="rArg"> [in] - a reference to an Arg to set the value. </param>
      /// <returns> Whether the Arg value was set to rArg. </returns>
      public virtual bool SetValue(string sKey, Arg rArg)
      {
         int   keyID;
         bool retVal;
         lock( m_cs )
         {
            if ( null == sKey )
            {
               return false;
            }
            sKey = sKey.Trim();

            //
            // Check to see if we need to use the ints or strings
            //
            keyID = (int) CtiOs_KeyStringMap.GetKeyID( sKey );
            retVal = false;
            // Any ID above ekwUnknownKeyword takes the keyword map; everything else stays under
            // the trimmed text key.
            if ( keyID > Int32_CtiOs.ekwUnknownKeyword )
            {
               try
               {
                  // Overwriting an existing key keeps positions unchanged but still changes the
                  // list's version, so cached iterators are dropped on every store.
                  ResetIterators();
                  // rArg is stored by reference; later changes to it show through this list.
                  m_ArgMapInt[ keyID ] = rArg;
                  retVal = true;
               }
               catch ( Exception exc )
               {
                  LOG( WARN, "SetValue, Caught exception: " + exc.Message );
                  retVal = false;
               }
            }
            else
            {
               try
               {
                  ResetIterators();
                  m_ArgMap[ sKey ] = rArg;
                  retVal = true;
               }
               catch ( Exception exc )
               {
                  LOG( WARN, "SetValue, Caught exception: " + exc.Message );
                  retVal = false;
               }
            }
            return retVal;
         }
      }

      /// <summary>
      /// <para> Set an <see cref="Arg"/> to a specified int value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="iValue"> [in] - int argument value to set.</param>
      /// <returns> Whether the Arg value was set to iValue.</returns>
      public virtual bool SetValue(Enum_CtiOs eKey, int iValue)
      {
         Arg   arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValue( iValue );
         }
         return false;
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified UInt value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="lValue"> [in] - unsigned int argument value to set.</param>
      /// <returns> Whether the Arg value was set to lValue.</returns>
      public virtual bool SetValueUInt(Enum_CtiOs eKey, long lValue)
      {
         if ( !Arg.IsValidUInt( lValue ) )
         {
            LOG( WARN, "SetValueUInt, input parameter lValue is not a valid UInt:" + lValue );
            return false;
         }

         Arg   arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValueUInt( lValue );
         }
         return false;
      }

      /// <summary>
      /// <para> Set a <see cref="Arg"/> to a specified short value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="nValue"> [in] - short argument value to set.</param>
      /// <returns> Whether the Arg value was set to nValue.</returns>
      public virtual bool SetValue(Enum_CtiOs eKey, short nValue)
      {
         Arg   arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValue( nValue );
         }
         return false;
      }

      /// <summary>
      /// <para> Set an <see cref="Arg"/> to a specified ushort value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="iValue"> [in] - int argument value to set.</param>
      /// <returns> Whether the Arg value was set to iValue.</returns>
      public virtual bool SetValueUShort(Enum_CtiOs eKey, int iValue)
      {
         if ( !Arg.IsValidUShort( iValue ) )
         {
            LOG( WARN, "SetValueUInt, input parameter iValue is not a valid UShort:" + iValue );
            return false;
         }

         Arg   arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValueUShort( iValue );
         }
         return false;
      }

      /// <summary>
      /// <para> Set an <see cref="Arg"/> to a specified bool value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="bValue"> [in] - boolean argument value to set.</param>
      /// <returns> Whether the Arg value was set to bValue.</returns>
      public virtual bool SetValue(Enum_CtiOs eKey, bool bValue )
      {
         Arg   arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValue( bValue );
         }
         return false;
      }

      /// <summary>
      /// <para> Set an <see cref="Arg"/> to a specified string value. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="sValue"> [in] - string argument value to set.</param>
      /// <returns> Whether the Arg value was set to sValue.</returns>
      public virtual bool SetValue(Enum_CtiOs eKey, string sValue )
      {
         Arg arArg = FindOrAddArg( eKey );
         if ( arArg != null )
         {
            return arArg.SetValue( sValue );
         }
         return false;
      }
      /// <summary>
      /// <para> Set an <see cref="Arg"/> to a specified string in the <see cref="Arguments"/> list. </para>
      /// </summary>
      /// <param name="eKey"> [in] - kExcludeID to use for the argument value. </param>
      /// <param name="rArg"> [in] - a reference to an Arg to set the value. </param>
      /// <returns> Whether the Arg value was set to rArg. </returns>
      public virtual bool SetValue(Enum_CtiOs eKey, Arg rArg)
      {
         int nKeyID = EnumCtiOsToInt32( eKey );

         bool retVal;
         lock( m_cs )
         {
            retVal = false;
            // Only keyword IDs strictly between ekwUnknownKeyword and ekwKeywordEnd are accepted;
            // others return false without storing.
            if ( nKeyID > Int32_CtiOs.ekwUnknownKeyword &&
                 nKeyID < Int32_CtiOs.ekwKeywordEnd
                 )
            {
               try
               {
                  ResetIterators();
                  m_ArgMapInt[ nKeyID ] = rArg;
                  retVal = true;
               }
               catch ( Exception exc )
               {
                  LOG( WARN, "SetValue, Caught exception: " + exc.Message );
                  retVal = false;
               }
            }
            return retVal;
         }
      }

      //
      // Arguments
      //
      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. </para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve (1 based index)</param>
      /// <param name="obArg">[out] - value of Arg at index iIndex (null on error)</param>
      /// <returns>Whether method found an Arg at index iIndex</returns>
      public virtual bool GetElement(int iIndex, out Arg obArg)
      {
         lock( m_cs )
         {
            obArg = null;
            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElement, parameter iIndex is invalid or out of boundaries" );
               return false;
            }
            try
            {
               // The second FindItemAt call reuses the cached position, so it returns the same
               // entry without walking again.
               DictionaryEntry deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;
               return true;
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElement, Caught exception: " + exc.Message );
               return false;
            }
         }
      }
      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be an Int.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="iValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether iValue was set to the held Arg value</returns>
      public virtual bool GetElementInt(int iIndex, out int iValue)
      {
         lock( m_cs )
         {
            iValue = Int32.MaxValue;

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementInt, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueInt( out iValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementInt, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
     /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be an Uint.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="nValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether nValue was set to the held Arg value</returns>
      public virtual bool GetElementUInt(int iIndex, out long nValue)
      {
         lock( m_cs )
         {
            nValue = Int64.MaxValue;

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementUInt, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueUInt( out nValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementUIntObj, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be a uShort.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="nValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether nValue was set to the held Arg value</returns>
      public virtual bool GetElementUShort(int iIndex, out int nValue)
      {
         lock( m_cs )
         {
            nValue = Int32.MaxValue;

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementUShort, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueUShort( out nValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementUShortObj, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be a short.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="nValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether nValue was set to the held Arg value</returns>
      public virtual bool GetElementShort(int iIndex, out short nValue)
      {
         lock( m_cs )
         {
            nValue = Int16.MaxValue;

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementShort, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueShort( out nValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementShort, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be a bool.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="bValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether bValue was set to the held Arg value</returns>
      public virtual bool GetElementBool(int iIndex, out bool bValue)
      {
         lock( m_cs )
         {
            bValue = false;

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementBool, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueBool( out bValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementBool, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must be a string.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="strValue">[out] - value of Arg at index iIndex</param>
      /// <returns>Whether strValue was set to the held Arg value</returns>
      public virtual bool GetElementString(int iIndex, out string strValue)
      {
         lock( m_cs )
         {
            strValue = "";

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementString, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Arg             obArg;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               obArg = (Arg) deItem.Value;

               if ( obArg.GetValueString( out strValue ) )
               {
                  return true;
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementString, Caught exception: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Gets an <see cref="Arg"/> by iIndex in the <see cref="Arguments"/> list. Arg object value must an Arguments.</para>
      /// </summary>
      /// <param name="iIndex">[in] - index of Arg to retrieve</param>
      /// <param name="argArguments">[out] - Arguments stored in Arg at index iIndex.</param>
      /// <returns>Whether argArguments was set to the held Arg <see cref="Arguments"/> value</returns>
      public virtual bool GetElementArguments(int iIndex, out Arguments argArguments)
      {
         argArguments = null;
         lock( m_cs )
         {
            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementArguments, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               // A stored Arg that is not an Arguments makes the cast throw, which is reported as
               // false.
               argArguments = (Arguments) deItem.Value;
               return true;
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementArguments, Caught exception: " + exc.Message );
               return false;
            }
         }
      }

      //
      // Validity
      //
      /// <summary>
      /// <para> Rerturns whether an Arg with the specified string key is in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for the Arg value.</param>
      /// <returns>Whether an Arg value is valid.</returns>
      public virtual bool IsValid(string sKey)
      {
         if ( null == sKey )
         {
            return false;
         }
         sKey = sKey.Trim();

         int   iKeyID;
         //
         // Check to see if we need to use the ints or strings
         //
         lock( m_cs )
         {
            iKeyID = (int) CtiOs_KeyStringMap.GetKeyID( sKey );
            // Known keyword names are checked only in the keyword map.
            if ( iKeyID > Int32_CtiOs.ekwUnknownKeyword )
            {
               return m_ArgMapInt.Contains( iKeyID );
            }
            return m_ArgMap.Contains( sKey );
         }
      }

      /// <summary>
      /// <para> Rerturns whether an Arg  is in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="rArg">[in] - Arg to check for.</param>
      /// <returns>Whether an Arg value is valid.</returns>
      public virtual bool IsValid(Arg rArg)
      {
         lock ( m_cs )
         {
            try
            {
               string objKey = null;
               // The Arg's string value is used as the key to look up, not the Arg object itself.
               if ( rArg.GetValueString( out objKey ) )
               {
                  return IsValid( objKey );
               }
            }
            catch ( Exception exc )
            {
               LOG( WARN, "IsValid, returned FALSE because: " + exc.Message );
               return false;
            }
         }
         return false;
      }

      /// <summary>
      /// <para> Rerturns whether an Arg with the specified int key is in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="iKey">[in] - key to use for the Arg value.</param>
      /// <returns>Whether an Arg value is valid.</returns>
      public virtual bool IsValid(int iKey)
      {
         // Only IDs strictly between ekwUnknownKeyword and ekwKeywordEnd can be present; others
         // return false.
         if ( iKey > Int32_CtiOs.ekwUnknownKeyword && iKey < Int32_CtiOs.ekwKeywordEnd )
         {
            return m_ArgMapInt.Contains( iKey );
         }
         return false;
      }

      /// <summary>
      /// <para> Rerturns whether an Arg with the specified <see cref="Enum_CtiOs"/> key is in the <see cref="Arguments"/> list.</para>
      /// </summary>
      /// <param name="eKey">[in] - key to use for the Arg value.</param>
      /// <returns>Whether an Arg value is valid.</returns>
      public virtual bool IsValid(Enum_CtiOs eKey)
      {
         return IsValid( (int) eKey );
      }

      /// <summary>
      /// <para> Gets a <see cref="string"/> key by iIndex in the <see cref="Arguments"/>  list. Used with GetElement methods. </para>
      /// </summary>
      /// <param name="iIndex">[in] - index of the key to retrieve.</param>
      /// <param name="strKey">[out] - key value of Arg at index iIndex</param>
      /// <returns>Whether strKey was set to the held key value</returns>
      public virtual bool GetElementKey(int iIndex, out string strKey)
      {
         lock( m_cs )
         {
            strKey = "";

            // check FindItemAt
            if ( null == FindItemAt( iIndex ) )
            {
               LOG( WARN, "GetElementKey, parameter iIndex is invalid or out of boundaries" );
               return false;
            }

            try
            {
               DictionaryEntry deItem;
               Object          pCurKey;

               deItem = (DictionaryEntry) FindItemAt( iIndex ).Current;
               pCurKey = deItem.Key;

               // Text keys are returned as stored; numeric keys are turned back into their keyword
               // name, so the result can be passed to the string-key methods.
               if( pCurKey is string )
               {
                  strKey = (string)pCurKey;
                  return true;
               }
               else if( pCurKey is int )
               {
                  int keyID = (int ) pCurKey;
                  strKey = CtiOs_KeyStringMap.GetKeyName( keyID );
                  return true;
               }
               LOG( WARN, "GetElementKey, Unknown key type" );
               return false;
            }
            catch ( Exception exc )
            {
               LOG( WARN, "GetElementKey, Caught Exception: " + exc.Message );
               return false;
            }
         }
      }

      //
      // Packaging methods
      //

      /// <summary>
      /// <para> Adds a pack/serialization method so that the <see cref="Arguments"/> values can be packed to a <see cref="Serialize"/>.
      ///        Serialization Format : number of Args,
      ///                               for each Arg : [ key, value ]
      /// </para>
      /// </summary>
      /// <param name="rSerialize"> [out] - Serialize received from <see cref="ArgPackager"/> </param>
      /// <returns> Number of bytes packed </returns>
      protected internal override int Pack2(Serialize rSerialize)
      {
         LOG( METHODS, "Pack2()" );
         if ( null == rSerialize )
         {
            LOG( WARN, "input parameter rSerialize is null" );
            return -1;
         }
         int     iOverallByteCount       = 0;
         int     iArgsWritten            = 0;
         string  keyName;
         Int32   keyID;
         byte    iendOfString            = 0;

         //
         // DANGER - m_ArgMap object MUST NOT be null
         // If it is, then code will crash here
         //

         lock( m_cs )
         {
            int      iNumArgs = NumElements();

            // On failure nothing here rewinds the stream, so bytes already written stay in it.
            int iSerializeStartMarker = rSerialize.GetCurrentAppendIndex();

            //
            // Write the number of Arguments to the serialize stream
            //
            if ( 0 > (  iOverallByteCount = rSerialize.WriteUShort( iNumArgs ) ) )
            {
               LOG( CRIT, "Pack2, failed to write number of Args packed" );
               return -1;
            }

            try
            {
               //
               // Write Args parameters to the serialize stream
               //
               LOG( LOGIC, "Pack2, " + iNumArgs + " Arguments to pack" );

               //
               // Write Int'd Keys
               //
               IDictionaryEnumerator it1 = m_ArgMapInt.GetEnumerator();
               while ( it1.MoveNext() )
               {
                  DictionaryEntry curMapEntry = (DictionaryEntry) it1.Current;

                  keyID = (Int32) curMapEntry.Key;
                  Arg pArg =(Arg) curMapEntry.Value;

                  LOG( LOGIC, "Arguments(" + GetHashCode() +
                              ").Pack2, writing Arg[" + (iArgsWritten+1) + "] Key Size 0xFFFF");

                  //
                  // Key size 0xFFFF : means binary/integer key
                  // write the marker
                  //
                  if ( 0 > ( iOverallByteCount = rSerialize.WriteUShort( 0xFFFF ) ) )
                  {
                     LOG( CRIT, "Arguments(" + GetHashCode() +
                                 ").Pack2, failed to write Arg[" + (iArgsWritten+1) +
                                 "] Key Size 0xFFFF" );

                     return iOverallByteCount;
                  }

                  LOG( LOGIC, "Arguments(" + GetHashCode() +
                              ").Pack2, writing Arg[" + (iArgsWritten+1) +
                              "] Key \"" + CtiOs_KeyStringMap.GetKeyName( keyID ) + "\"" );

                  //
                  // Write the int key
                  //
                  if ( 0 > ( iOverallByteCount = rSerialize.WriteUShort( keyID ) ) )
                  {
                     LOG( CRIT, "Arguments(" + GetHashCode() +
                                 ").Pack2, failed to write Arg[" + (iArgsWritten+1) +
                                 "] Key \"" + CtiOs_KeyStringMap.GetKeyName( keyID ) + "\"" );

                     return iOverallByteCount;
                  }

                  //
                  // Write the Arg
                  //
                  if ( 0 > ( iOverallByteCount = ArgPackager.Pack2( rSerialize, pArg ) ) )
                  {
                     LOG( CRIT, "Pack2, failed to Pack Arg[" + (iArgsWritten+1) +
                                "], Key: \"" + CtiOs_KeyStringMap.GetKeyName( keyID ) + "\"" );
                     return iOverallByteCount;
                  }

                  iArgsWritten++;
               } // end while loop

               //
               // Write String'd Keys
               //
               it1 = m_ArgMap.GetEnumerator();
               while ( it1.MoveNext() )
               {
                  DictionaryEntry curMapEntry = (DictionaryEntry) it1.Current;

                  keyName = (string) curMapEntry.Key;
                  Arg pArg = (Arg) curMapEntry.Value;

                  int iKeyNameSize = 0;
                  iKeyNameSize = keyName.Length;

                  LOG( LOGIC, "Pack2, writing Arg[" + (iArgsWritten+1) +
                              "] Key Size " + iKeyNameSize );
                  //
                  // Write the KeyName size + 1 for null termination
                  //
                  if ( 0 > ( iOverallByteCount = rSerialize.WriteUShort( iKeyNameSize+1 ) ) )
                  {
                     LOG( LOGIC, "Arguments(" + GetHashCode() +
                                 ").Pack2, failed to write KeyName size of Arg[" + (iArgsWritten+1) +
                                 "], Key: \"" + keyName + "\"" );
                     return iOverallByteCount;
                  }

                  //
                  // Write the KeyName
                  //
                  LOG( LOGIC, "Pack2, writing Arg[" + (iArgsWritten+1) +
                              "], Key: \"" + keyName + "\"" );
                  if ( 0 > ( iOverallByteCount = rSerialize.Write( SupportClass.ToByteArray( keyName ), iKeyNameSize ) ) )
                  {
                     LOG( CRIT, "Pack2, failed to write KeyName of Arg[" + (iArgsWritten+1) +
                                "], Key: \"" + keyName + "\"" );
                     return iOverallByteCount;
                  }

                  // serialize rids you of your null character so we have to make sure to append it.
                  iendOfString = 0;
                  if ( rSerialize.WriteByte( iendOfString ) < 0 )
                  {
                     LOG( CRIT, "Pack, failed to write a null byte" );
                     return -1;
                  }

                  //
                  // Write the Arg
                  //
                  if ( 0 > ( iOverallByteCount = ArgPackager.Pack2( rSerialize, pArg ) ) )
                  {
                     LOG( CRIT, "Pack2, failed to Pack Arg[" + (iArgsWritten+1) +
                                "], Key: \"" + keyName + "\"" );
                     return iOverallByteCount;
                  }

                  iArgsWritten++;
               } // end while loop
            } // end try
            catch ( Exception exc )
            {
               LOG( WARN, "Pack2, caught exception \"" + exc.ToString() + "\"" );
               return -1;
            }
         }
         // This is the return value of the last write or pack call, not a total of all bytes.
         return iOverallByteCount;
      }
      //
      // Unpack methods
      //
      /// <summary>
      /// <para> Adds the unpack/deserialization method so that <see cref="Arguments"/> values can be unpacked
      ///        from a <see cref="Serialize"/>.
      ///        Serialization Format : number of Args,
      ///                               for each Arg : [ key, value ]
      ///  </para>
      /// </summary>
      /// <param name="rSerialize"> [in] - Serialize containing packed <see cref="Arg"/> parameters
      ///                                  received from <see cref="ArgPackager"/> </param>
      /// <returns> Number of Args unpacked and added into Arguments instance. </returns>
      protected internal override int Unpack2(Serialize rSerialize)
      {
         LOG( METHODS, "Unpack()" );
         int   iSerializeBytes   = rSerialize.GetLength();
         if ( iSerializeBytes <= 0 )
         {
            return -1;
         }
         int     iNumArgs;
         try
         {
            // The count is read as signed; a value with the high bit set comes out negative and is
            // refused.
            iNumArgs = rSerialize.ReadShort();
            if ( iNumArgs < 0 )
            {
               LOG( WARN, "Unpack2, Invalid number of elemnets in the argumnet array from the Serialize stream." );
               return -1;
            }
         }
         catch ( Exception exc )
         {
            LOG( CRIT, "Unpack2, Caught exception while reading a short because: " + exc.Message );
            return -1;
         }

         int     iUnpackedArgCount    = 0;
         int     iArgsRead            = 0;
         int     iNumBytesKeyName;
         Enum_CtiOs iKeyID               = Enum_CtiOs.invalidENUM_CtiOs;
         LOG( LOGIC, "Unpack, read Number of Arguments " + iNumArgs );
         // iArgsRead counts entries read, not bytes; the loop also stops when the stream
         // runs dry before the count is reached.
         while ( rSerialize.GetLength() > 0 && iNumArgs > 0 && iArgsRead < iNumArgs )
         {
            //
            // Get the KeyName Size for this Arg object
            //
            try
            {
               iNumBytesKeyName = rSerialize.ReadUShort();
            }
            catch ( Exception exc )
            {
               LOG( CRIT, "Unpack, failed to read Key Length from Serialize object due to: " + exc.Message );
               return -1;
            }
            LOG( LOGIC, "Unpack, read Arg[" + iArgsRead + "] Key Size " + iNumBytesKeyName );

            //
            // If keyname size is 0xFFFF,
            // then, the keyname is a Int32 key wrapped in a UShort
            //
            if ( iNumBytesKeyName == 0xFFFF )
            {
               //
               // Extract the Int32
               //
               try
               {
                  iKeyID = (Enum_CtiOs) ( rSerialize.ReadUShort() );
               }
               catch ( Exception exc )
               {
                  LOG( CRIT, "Unpack2: Failed to read Key number from Serialize object due to:" + exc.Message );
                  return -1;
               }
               LOG( LOGIC, "Unpack2, read Arg[" + iArgsRead +
                           "] Key \"" + CtiOs_KeyStringMap.GetKeyName( iKeyID ) + "\"" );

               // Extract the Arg
               Arg pArg = ArgPackager.Unpack2( rSerialize );
               // An entry whose Arg fails to unpack still counts as read but is not added, so the
               // result can be lower than the count in the stream.
               iArgsRead++;
               if ( pArg != null )
               {
                  //Add the Key/Arg pair to our Arguments object
                  if ( SetValue( iKeyID, pArg ) )
                  {
                     iUnpackedArgCount++;
                  }
                  else
                  {
                     LOG( WARN, "Unpack2, failed to add unpacked arg to array" );
                  }
               }
            }
            else
            {
               string strKey = null;
               //
               // Extract the KeyName in the Serialize object
               //
               try
               {
                  byte[] bytes  =   rSerialize.Read( iNumBytesKeyName );
                  // The last byte is the terminator written by Pack2 and is left out of the key;
                  // each byte becomes one char with no text decoding.
                  char[] chars  =   new char[ bytes.GetLength(0) -1 ];
                  for( int i = 0; i < bytes.GetLength(0) - 1; i++)
                     chars[ i ] = (char) bytes[ i ];
                  strKey = new String( chars );
                  strKey.Trim() ;
               }
               catch ( Exception exc )
               {
                  LOG( CRIT, "Unpack2: failed to read KeyName from Serialize object due to: " + exc.Message );
                  return -1;
               }
               LOG( LOGIC, "Unpack2, read Arg[" + iArgsRead + "] Key \"" + strKey + "\"" );

               // Extract the Arg
               Arg pArg = ArgPackager.Unpack2( rSerialize );
               iArgsRead++;
               if ( pArg != null )
               {
                  //Add the Key/Arg pair to our Arguments object
                  if ( SetValue( strKey, pArg ) )
                  {
                     iUnpackedArgCount++;
                  }
                  else
                  {
                     LOG( WARN, "Unpack2, failed to add unpacked arg to array" );
                  }
               }
            }
         }
         return iUnpackedArgCount;
      }


      /// <summary>
      /// <para>Returns the Arg class type</para>
      /// </summary>
      /// <returns>ArgClassID.</returns>
      public override ArgClassID GetClassID()
      {
         return ArgClassID.eArguments;
      }

      //
      // DUMP METHODS
      //
      /// <summary>
      /// <para> Formats all string keys, argument types, and string values of Args in an Arguments.</para>
      /// </summary>
      /// <returns>String containing all argument values for logging.</returns>
      public virtual string DumpArgs()
      {
         // Format is "(key:value key:value)"; keys that cannot be read are skipped, so the spacing
         // can be uneven.
         int iNumElements  = NumElements();
         string pKey="";
         StringBuilder outStr = new StringBuilder(256);
         outStr.Append("(");
         for (int i = 1; i <= iNumElements; i++)
         {
            try
            {
               if( GetElementKey(i,out pKey) )
               {
                  outStr.Append(DumpArg(pKey));
                  if ( i < iNumElements )
                  {
                     outStr.Append(' ');
                  }
               }
            }
            catch( Exception e )
            {
               LOG(WARN,"Skipped dumping argument because: "+e.Message);
            }
         }
         outStr.Append(")");
         return outStr.ToString();
      }

      /// <summary>
      /// <para> Formats the key string argument and its string value.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for formatting.</param>
      /// <returns>String containing key and value for logging.</returns>
      public virtual string DumpArg(string sKey)
      {
        string retVal = "";

        if (null == sKey)
            return retVal;

        if (sKey.Length <= 0)
            return retVal;

        sKey = sKey.Trim();

        try
        {
            Arg obArg = null;
            if (GetValue(sKey, out obArg))
                retVal = FormatArgString(sKey, obArg);
            else
                retVal = sKey + ":does not exist";
        }
        catch( Exception e )
        {
           retVal = sKey + ":does not exist";
           LOG(WARN,"DumpArg Caught exception because: " + retVal + " and " + e.Message);
        }
         return retVal;
      }


      /// <summary>
      /// <para> Formats the key string argument and its string value.</para>
      /// </summary>
      /// <param name="sKey">[in] - key to use for formatting.</param>
      /// <param name="rArg">[in] - Arg to use for formatting.</param>
      /// <returns>String containing key and value for logging.</returns>
      public virtual string FormatArgString(string sKey, Arg rArg)
      {
        if (null == sKey)
            return null;

        sKey = sKey.Trim();

        StringBuilder retStr = new StringBuilder("");
        Enum_CtiOs eCtiOsKeyword = CtiOs_KeyStringMap.GetKeyID(sKey);
        // Only known keywords can get the special formats below; others fall through to the
        // type-based format.
        if ((int) eCtiOsKeyword > Int32_CtiOs.ekwUnknownKeyword)
        {
            try
            {
               int dispValueInt = 0;
               long dispValueUInt = 0;
               int dispValueUShort = 0;
               switch (eCtiOsKeyword)
               {
                  case Enum_CtiOs.ekwCallConnectionStatus:
                     rArg.GetValueUShort(out dispValueUShort);
                     retStr.Append(sKey).Append(":").Append(CtiOs_EnumStrings.LCSToString((CallConnectionStatus)dispValueUShort));
                     return retStr.ToString();

                  case Enum_CtiOs.ekwAgentState:
                        rArg.GetValueUShort(out dispValueUShort);
                        retStr.Append(sKey).Append(":").Append(CtiOs_EnumStrings.AgentStateToString((AgentState)dispValueUShort));
                        return retStr.ToString();

                  case Enum_CtiOs.ekwEvent_ID:
                        rArg.GetValueInt(out dispValueInt);
                        retStr.Append(sKey).Append(":").Append(CtiOs_EnumStrings.EventIDToString((EventID)dispValueInt));
                        return retStr.ToString();
                     //
                     // Try to print CallID's as hex numbers
                     //
                  case Enum_CtiOs.ekwCallID:
                  {
                     rArg.GetValueUInt( out dispValueUInt );
                     // Shown as uppercase hex, e.g. 255 gives "ekwCallID name:0xFF" with the key
                     // as passed in.
                     string strValue = System.Convert.ToString(dispValueUInt, 16).ToUpper();
                     retStr.Append(sKey).Append(":0x").Append(strValue);
                     return retStr.ToString();
                  }

                  //
                  // Try to print Handle's as hex numbers
                  //
                  case Enum_CtiOs.ekwRequestHandle:
                  {
                     rArg.GetValueUInt( out dispValueUInt );
                     string strValue = System.Convert.ToString(dispValueUInt, 16).ToUpper();
                     retStr.Append(sKey).Append(":0x").Append(strValue);
                     return retStr.ToString();
                  }

                  // Other keywords fall through to the type-based format below.
                  default:
                     break;
               }
            }
            catch( Exception exc )
            {
               LOG(WARN,"FormatArgSting Caught exception: " + exc.Message );
               // A failure in a special format returns what was built so far, often an empty
               // string, rather than trying the type-based format.
               return retStr.ToString();
            }
         }

         ArgDataType iArgType = rArg.GetArgType();
         switch (iArgType)
         {
            //
            // Print out embedded Arrays
            //
            case ArgDataType.ARG_ARGUMENT:
               try
               {
                  ArgArguments pArgEmbeddedArg = (ArgArguments) rArg;
                  retStr.Append(sKey).Append(":").Append(pArgEmbeddedArg.GetValue().DumpArgs());
               }
               catch ( Exception exc )
               {
                  retStr.Append("Error getting embedded ArgArguments array values");
                  LOG( WARN, retStr + " because : " + exc.Message );
               }
               break;

            //
            // Print out embedded Arrays
            //
            case ArgDataType.ARG_ARGARRAY:
               try
               {
                  Arguments pArgArguments = (Arguments) rArg;
                  retStr.Append(sKey).Append(":").Append(pArgArguments.DumpArgs());
               }
               catch ( Exception exc )
               {
                  retStr.Append("Error getting embedded Arguments array values");
                  LOG( WARN, retStr + " because : " + exc.Message );
               }
               break;

            case ArgDataType.ARG_INT:
            case ArgDataType.ARG_UINT:
            case ArgDataType.ARG_USHORT:
            case ArgDataType.ARG_SHORT:
            case ArgDataType.ARG_BOOL:
            case ArgDataType.ARG_STRING:
               try
               {
                  string strValue = null;
                  rArg.GetValueString( out strValue );
                  // An empty string value is shown as "(null)" so it is visible in logs.
                  retStr.Append(sKey).Append(":").Append( strValue.Length == 0 ? "(null)" : strValue);
               }
               catch ( Exception exc )
               {
                  LOG( WARN, "FormatArgSting Caught exception: " + exc.Message );
               }
               break;
            default:
               try
               {
                  string strValue = null;
                  rArg.GetValueString( out strValue );
                  retStr.Append(sKey).Append(":").Append( strValue);
               }
               catch ( Exception exc )
               {
                  retStr.Append(sKey).Append(":Unknown Type");
                  LOG( WARN, "FormatArgSting, Found " + retStr.ToString() + " and caught exception " + exc.Message  );
               }
               break;
           }
           return retStr.ToString();
        }

        /// <summary>
        /// <para> Returns the string representation of this Arguments</para>
        /// </summary>
        /// <returns>DumpArgs()'s return value </returns>
        public override string ToString()
        {
           // The same text as DumpArgs, so ToString has the same cost as DumpArgs.
           return DumpArgs();
        }
    } // Arguments class
}
