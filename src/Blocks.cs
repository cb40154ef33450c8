/*
 * Declares the two enumerations that classify program blocks: BlockSetType lists the block
 * categories and BlockType lists each individual block kind. Neither enum assigns explicit values,
 * so each member's number is its zero-based position in the list.
 */
using System.Xml.Serialization;

namespace ZalreVo
{
    /// <summary>
    /// Values run from None = 0 to Comment = 10, and because None comes first, an unset field of
    /// this type reads as None.
    /// </summary>
    public enum BlockSetType
    {
        None,
        Motion,
        Speech,
        Sound,
        Data,
        Events,
        Control,
        Sensing,
        Operators,
        MoreBlocks,
        /// <summary>
        /// Comment is 10 here but 100 in BlockType, so the two enums share this name without
        /// sharing its number, and a value cannot be cast from one enum to the other.
        /// </summary>
        Comment
    }

    /// <summary>
    /// This enum has no None member, so default(BlockType) is GenericChangeMotor (0). Inserting or
    /// removing a member renumbers every member after it; for example, adding one before LessThan
    /// moves LessThan from 71 to 72, which changes the meaning of any block type held as a number.
    /// </summary>
    public enum BlockType
    {
        GenericChangeMotor,              
        GenericSetMotor,                 
        GenericSpeed,                    
        GenericAcceleration,             
        SetLED,                          
        GenericSetLED,                   
        GenericChangeLED,                
        SayUntilDone,                    
        Say,                             
        DBFile,                          
        StopAllSpeech,                   
        SetVoice,                        
        SetProsody,                      
        PlaySound,                       
        PlaySoundUntilDone,              
        StopAllSounds,                   
        WhenFlagClicked,                 
        WhenGenericKeyPressed,           
        WhenWordHeard,                   
        WhenIReceive,                    
        RemoteControl,                   
        Broadcast,                       
        BroadcastAndWait,                
        MakeMessage,                     
        WaitForSecs,                     
        RepeatTimes,                     
        Forever,                         
        If,                              
        IfElse,                          
        WaitUntil,                       
        RepeatUntil,                     
        GenericStop,                     
        CameraColour,                    
        CameraX,                         
        CameraY,                         
        MouseX,                          
        MouseY,                          
        GenericMotor,                    
        FacesDetected,                   
        FaceSize,                        
        ResetTimer,                      
        Timer,                           
        Speech,                          
        TopLip,                          
        BottomLip,                       
        Movement,                        
        GenericKeyPress,                 
        GenericInput,                    
        Loudness,                        
        MessageParameter,                
        MessageID,                       
        SaturationX,                     
        SaturationY,                     
        ColourName,                      
        Weather,                         
        Temperature,                     
        GenericTime,                     
        AskAndWait,                      
        AskAndListen,                    
        Answer,                          
        Webservice,                      
        I2CInput,                        
        OPIHeight,                       
        OPITemperature,                  
        OPIVerticalVelocity,             
        OPIHorizontalVelocity,           
        OPILocationX,                    
        OPILocationY,                    
        OPICourseDegrees,                
        GenericBooleanInput,             
        GenericLED,                      
        LessThan,                        
        GreaterThan,                     
        EqualTo,                         
        And,                             
        Or,                              
        Plus,                            
        Minus,                           
        Multiply,                        
        Divide,                          
        PickRandom,                      
        Mod,                             
        Join,                            
        Not,                             
        GreaterThanEqualTo,              
        LessThanEqualTo,                 
        Round,                           
        MakeVariable,                    
        GenericVariable,                 
        GenericChangeVariable,           
        GenericSetVariable,              
        MakeList,                        
        GenericList,                     
        GenericAddToList,                
        GenericDeleteOfList,             
        GenericInsertAtOfList,           
        GenericReplaceItemOfWithList,    
        GenericItemOfList,               
        GenericLengthOfList,             
        GenericListContains,             
        /// <summary>
        /// Comment is the last member, with value 100, so the enum has 101 members and the named
        /// values span 0 to 100; casting a larger integer still compiles but names no member.
        /// </summary>
        Comment
    }
}
