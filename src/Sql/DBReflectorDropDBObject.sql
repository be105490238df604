-- Run once on each database that DBReflector deploys objects into: DBObjectCreator drops an object
-- through this procedure before it creates it again. Body as in SqlConsts.Procedure_DBReflectorDropDBObject.
CREATE PROCEDURE DBReflectorDropDBObject
	@Name nvarchar(128),
	@Type varchar(20)
AS
	Declare @DropProc nvarchar(1000)
	Declare @DropSql nvarchar(1000)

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
