/*
 * Holds the database names of the stored procedures the reflector uses, T-SQL text for their
 * bodies, a default date and upper-case object type words. The bodies are statement fragments that
 * read parameters and variables by name, such as @Name, @Type, @tableName and @ProcName. They
 * query SQL Server's INFORMATION_SCHEMA views and the sysobjects and syscomments tables. The
 * column aliases in the results match the DBReflectorStrings names that the row readers look up.
 */
using System;

namespace Evdanix.Common.DBReflector.DataAccess
{ 
    public static class SqlConsts
    {

        // procedures
        public const string sp_GetAllProcedureInfo = "DBReflectorGetAllProcedureInfo";
        /// <summary>
        /// Each procedure name matches the suffix of a body constant below; for example,
        /// sp_GetProcedureDef and Procedure_DBReflectorGetProcedureDef.
        /// </summary>
        public const string sp_GetProcedureInfo = "DBReflectorGetProcedureInfo";
        public const string sp_GetProcedureDef = "DBReflectorGetProcedureDef";
        public const string sp_GetObjectId = "DBReflectorGetId";
        public const string sp_DropDBObject = "DBReflectorDropDBObject";
        public const string sp_GetAllTableColumns = "DBReflectorGetTableColumns";
        public const string sp_GetAllTableNames = "DBReflectorGetAllTableNames";
        public const string sp_GetTableInfo = "DBReflectorGetTableInfo";

        /// <summary>
        /// Parsed by DBObjectFactory to stand for any creation or alteration date that has not been
        /// loaded yet.
        /// </summary>
        public const string DEFAULT_DATE = "01/01/1790";

        public const string Procedure_DBReflectorDropDBObject = @"
	            Set @DropProc = 'if exists (select * from dbo.sysobjects where id = object_id(N''[' + 
					            @Name + ']'') and OBJECTPROPERTY(id, N''IsProcedure'') = 1)' + 
					            ' Drop Procedure [' + @Name + ']'
            					
	            Select @DropSql = 
		            CASE(@Type)
			            WHEN 'PROCEDURE' THEN @DropProc
			            WHEN 'P' THEN @DropProc

			            ELSE
				            'error'-- Dropping of database object type [' + @Type + '] Not supported'
		            END

		            if( @DropSql='error' )
		            begin
			            Declare @ErrorMessage varchar(500)
			            Set @ErrorMessage = 'Dropping of database object type [' + @Type + '] Not supported'
			            RaisError(@ErrorMessage,16,1,@Type)
			            return
		            end

		            EXEC (@DropSql)
            ";

        /// <summary>
        /// Lists every procedure, sorted by name, with its id from sysobjects matched by name. The
        /// Type text 'Procedure' maps back to DBObjectType.Procedure through
        /// DBObjectTypeHelper.GetType.
        /// </summary>
        public const string Prodcedure_DBReflectorGetAllProcedureInfo = @"
                SELECT
	                rout.ROUTINE_NAME			as [Name],
	                --ROUTINE_TYPE	as [Type],
	                CASE(rout.ROUTINE_TYPE)
		                WHEN 'FUNCTION'	THEN 'Function'
		                WHEN 'PROCEDURE' THEN 'Procedure'
		                ELSE 'Unknown'
	                END						as [Type],
	                rout.LAST_ALTERED			as [LastAltered],
	                rout.CREATED				as [Created],
	                obj.id						as [Id]
                FROM INFORMATION_SCHEMA.ROUTINES rout
                join sysobjects obj on obj.name=rout.ROUTINE_NAME
                WHERE ROUTINE_TYPE='PROCEDURE'
                ORDER BY rout.ROUTINE_NAME
                ";

        public static readonly string procTypeString = "PROCEDURE";
        public static readonly string functionTypeString = "FUNCTION";
        public static readonly string viewTypeString = "VIEW";
        public static readonly string tableTypeString = "TABLE";

        /// <summary>
        /// Returns only the table and column names for one table. The nolock hint reads without
        /// taking shared locks, so it can see uncommitted rows.
        /// </summary>
        public const string Procedure_DBReflectorGetAllTableColumnNames = @"
	            Select	col.TABLE_NAME			AS [TableName],
			            col.COLUMN_NAME			as [ColumnName]
	            From INFORMATION_SCHEMA.COLUMNS col with (nolock)
	            Where	col.TABLE_NAME=@tableName
            ";

        /// <summary>
        /// Returns base tables only, leaving out views, in ascending name order.
        /// </summary>
        public const string Procedure_DBReflectorGetAllTableNames = @"
	            Select		TABLE_NAME			as [TableName]
	            From INFORMATION_SCHEMA.TABLES with (nolock)
	            Where TABLE_TYPE = 'BASE TABLE'
	            Order by TABLE_NAME asc
            ";

        /// <summary>
        /// Maps a long or short type word to a sysobjects type code. For example, 'TABLE', 'T' or
        /// 'U' becomes 'U', and 'FUNCTION', 'F' or 'FN' becomes 'FN'. An unrecognised type raises a
        /// severity 16 error, which does not end the batch; the SELECT that follows then finds no
        /// row, since no object has type 'error'.
        /// </summary>
        public const string Procedure_DBReflectorGetId = @"
            DECLARE @typeCode varchar(10)

            SELECT @typeCode=
			            CASE(@Type)
				            WHEN 'PROCEDURE' THEN 'P'
				            WHEN 'P' THEN 'P'

			                WHEN 'FUNCTION' THEN 'FN'
				            WHEN 'F' THEN 'FN'
				            WHEN 'FN' THEN 'FN'

				            WHEN 'TABLE' THEN 'U'
				            WHEN 'T' THEN 'U'
				            WHEN 'U' THEN 'U'

				            WHEN 'VIEW' THEN 'V'
				            WHEN 'V' THEN 'V'

				            ELSE	--THROW ERROR
					            'error'
				            --'test'
            /*					RAISERROR('Unrecognized objec type')
					            RAISERROR('ERROR',15,1,1,1,1)*/

			            END
            IF @typeCode='error'
            BEGIN
	            RAISERROR ('Unrecognized objec type:  %s',16,1,@Type);
            end

            SELECT id				as [id]
            FROM sysobjects
            WHERE name=@name and type=@typeCode AND schema_ver = 0
            ";

        /// <summary>
        /// Returns name, type and dates for every routine, with no filter and no id.
        /// </summary>
        public const string Procedure_DBReflectorGetProcedure = @"
            SELECT
	            ROUTINE_NAME	as [Name],
	            --ROUTINE_TYPE	as [Type],
	            CASE(ROUTINE_TYPE)
		            WHEN 'FUNCTION'	THEN 'Function'
		            WHEN 'PROCEDURE' THEN 'Procedure'
		            ELSE 'Unknown'
	            END				as [Type],
	            LAST_ALTERED	as [LastAltered],
	            CREATED			as [Created]
            FROM INFORMATION_SCHEMA.ROUTINES
            ";

        public const string Procedure_DBReflectorGetProcedureDef = @"
            DECLARE @id int
            DECLARE @name nvarchar(128)
            SELECT @id =id, @name=name FROM [sysobjects] WHERE type = 'p' AND schema_ver = 0 AND name =@ProcName
            --SELECT @id
            SELECT 
	            @id			as [ID],
	            @name		as [Name],
	            [text]		as [Definition]
            FROM syscomments WHERE id=@id
            ";

        public const string Procedure_DBReflectorGetProcedureInfo = @"
            SELECT
	            rout.ROUTINE_NAME	as [Name],
	            --ROUTINE_TYPE	as [Type],
	            CASE(rout.ROUTINE_TYPE)
		            WHEN 'FUNCTION'	THEN 'Function'
		            WHEN 'PROCEDURE' THEN 'Procedure'
		            ELSE 'Unknown'
	            END				as [Type],
	            rout.LAST_ALTERED	as [LastAltered],
	            rout.CREATED			as [Created],
	            obj.id			as [Id]
            FROM INFORMATION_SCHEMA.ROUTINES rout
            join sysobjects obj on obj.name=rout.ROUTINE_NAME
            WHERE rout.ROUTINE_NAME = @ProcName

            /*
            SELECT
	            ROUTINE_NAME	as [Name],
	            --ROUTINE_TYPE	as [Type],
	            CASE(ROUTINE_TYPE)
		            WHEN 'FUNCTION'	THEN 'Function'
		            WHEN 'PROCEDURE' THEN 'Procedure'
		            ELSE 'Unknown'
	            END				as [Type],
	            LAST_ALTERED	as [LastAltered],
	            CREATED			as [Created]
            FROM INFORMATION_SCHEMA.ROUTINES
            */
            ";

        public const string Procedure_DBReflectorGetTableColumns = @"
            Select	col.TABLE_NAME			AS [TableName],
			            col.COLUMN_NAME			as [ColumnName],
			            col.ORDINAL_POSITION	as [OrdinalPosition],
			            col.COLUMN_NAME			as [ColumnName],

            --			Case
            --				When exists( 
            --						Select * from INFORMATION_SCHEMA.TABLE_CONSTRAINTS const with (nolock)
            --						left join INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage on usage.TABLE_NAME=const.TABLE_NAME
            --						Where const.TABLE_NAME=@tableName and usage.COLUMN_NAME=col.COLUMN_NAME and const.CONSTRAINT_TYPE='PRIMARY KEY' )
            --				Then	'True'
            --				Else	'False'
            --			End						as [IsPrimaryKey],

			            Case
				            When usage.CONSTRAINT_NAME is not null then 'True'
				            Else	'False'
			            End						as [IsPrimaryKey],			

			            Case
				            When col.Is_Nullable='YES' Then 'True'
				            Else 'False'
			            End						as [IsNullable],
			            col.DATA_TYPE			as [DataType],
			            col.CHARACTER_MAXIMUM_LENGTH as [CharacterMaxLen],			
            --usage.CONSTRAINT_NAME,
            --usage.*,
            --tCon.*,
			            --col.*,
			            'end'
	            From INFORMATION_SCHEMA.COLUMNS col with (nolock)
            --	left join INFORMATION_SCHEMA.KEY_COLUMN_USAGE keyCol on keyCol.COLUMN_NAME=col.COLUMN_NAME and keyCol.TABLE_NAME=col.TABLE_NAME
            --	left join INFORMATION_SCHEMA.TABLE_CONSTRAINTS tCon on tCon.TABLE_NAME=col.TABLE_NAME and tCon.CONSTRAINT_NAME=keyCol.CONSTRAINT_NAME

	            left join INFORMATION_SCHEMA.TABLE_CONSTRAINTS tCon 
		            on tCon.TABLE_NAME=col.TABLE_NAME 
		            --and tCon.CONSTRAINT_NAME=keyCol.CONSTRAINT_NAME
		            and tCon.CONSTRAINT_TYPE='PRIMARY KEY'

	            left join INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage 
		            on	usage.TABLE_NAME=@tableName
			            and usage.COLUMN_NAME=col.COLUMN_NAME
			            and usage.CONSTRAINT_NAME=tCon.CONSTRAINT_NAME
            		
	            Where col.TABLE_NAME=@tableName
	            Order by col.ORDINAL_POSITION asc	
            ";

        /// <summary>
        /// Returns one row for a user table (xtype 'U'), with crdate as Created and refdate as
        /// LastAltered.
        /// </summary>
        public const string Procedure_DBReflectorGetTableInfo = @"
	        Select
		        obj.[name]			as [Name],
		        obj.refdate			as [LastAltered],
		        obj.crdate			as [Created]
	        From sysobjects obj
	        Where obj.[name]=@tableName and obj.xtype='U'
          ";

    }
}
