/*
 * Describes one block by its set type and block type, a default value, and edited and highlighted
 * flags. It is marked Serializable, and its fields are public. ImageName builds a GIF file name
 * from the two enum names, and GetTextCode gives a short text code for the block type. Match
 * decides equality from the block type, and for some types also from BlockDefault.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalreVo
{
    [Serializable]
    public class Block
    {
        /// <summary>
        /// The set type's enum name comes first, then the block type's name, then ".gif", so a
        /// block of type IfElse gives a name ending in "IfElse.gif".
        /// </summary>
        public string ImageName { get { return this.BlockSetType.ToString() + this.BlockType.ToString() + ".gif"; } }
        public BlockSetType BlockSetType;
        public BlockType BlockType;

        public string BlockDefault = string.Empty;
        public bool Edited = false;
        public bool Highlighted = false;

        /// <summary>
        /// This constructor leaves both enums at their zero value and BlockDefault empty.
        /// </summary>
        public Block()
        {

        }

        public Block(BlockSetType blockSetType, BlockType blockType)
        {
            this.BlockSetType = blockSetType;
            this.BlockType = blockType;
        }

        public Block(BlockSetType blockSetType, BlockType blockType, string blockDefault)
            : this(blockSetType, blockType)
        {
            this.BlockDefault = blockDefault;
        }



        public string GetTextCode()
        {
            switch (this.BlockType)
            {
                // IfElse is the only renamed case and becomes "if". Every other type returns its
                // enum name unchanged.
                case BlockType.IfElse:
                    return "if";
                default:
                    return this.BlockType.ToString();

            }


        }

        /// <summary>
        /// Blocks match when their types are equal. For the generic and I2C types, BlockDefault
        /// (the chosen port, variable and so on) must also be equal, and the comparison is
        /// case-sensitive. A null argument throws.
        /// </summary>
        public bool Match(Block other)
        {
            if (this.BlockType != other.BlockType)
                return false;

            // BlockSetType is never compared, so blocks from different sets with the same type can
            // match.
            switch (this.BlockType)
            {
                case BlockType.GenericInput:
                case BlockType.GenericTime:
                case BlockType.GenericMotor:
                case BlockType.GenericLED:
                case BlockType.GenericBooleanInput:
                case BlockType.I2CInput:
                case BlockType.GenericVariable:
                case BlockType.GenericList:
                    if (this.BlockDefault != other.BlockDefault)
                        return false;
                    break;
                default:
                    break;
            }

            return true;
        }


    }
}
